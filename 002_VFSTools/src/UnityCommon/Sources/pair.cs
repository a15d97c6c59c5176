namespace UnityCommon.Util.std
{
    public class pair<A, B>
    {
        public A first;
        public B second;

        public pair(A first, B second)
        {
            this.first = first;
            this.second = second;
        }
    }
}
