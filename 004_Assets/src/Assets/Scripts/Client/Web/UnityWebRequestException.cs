using System;

namespace RentaLia.Client
{
    public class UnityWebRequestException : Exception
    {
        public long responseCode { get; private set; }

        public UnityWebRequestException(long responseCode, string error)
            : base(error)
        {
            this.responseCode = responseCode;
        }
    }
}
