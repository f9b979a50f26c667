// Stand-in for the Xbox 360 Compact Framework's Thread.SetProcessorAffinity, which pinned a thread
// to one of the console's hardware threads. A PC has no such call, so it does nothing.
namespace System.Threading
{
    public static class ThreadAffinityExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] processorAffinity) { }
    }
}
