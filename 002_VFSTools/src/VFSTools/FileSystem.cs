using System.Collections.Generic;
using System.IO;

namespace UnityCommon
{
    public class FileSystem
    {
        private List<IFileSystemDriver> drivers_ = new List<IFileSystemDriver>();

        public bool contains(IFileSystemDriver driver)
        {
            return drivers_.Contains(driver);
        }

        public void addDriver(IFileSystemDriver driver)
        {
            drivers_.Add(driver);
        }

        public bool exists(string file)
        {
            return drivers_.Exists(d => d.exists(file, false));
        }

        public Stream openFile(string file, FileMode mode)
        {
            foreach (var driver in drivers_)
            {
                if (mode == FileMode.Open && !driver.exists(file, false))
                    continue;

                var stream = driver.openFile(file, mode);
                if (stream != null)
                    return stream;
            }

            return null;
        }
    }
}
