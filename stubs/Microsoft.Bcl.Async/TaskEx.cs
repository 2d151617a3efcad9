// Stand-in for Microsoft.Bcl.Async's TaskEx, which NuGet does not serve here: hands on to Task.Run.
using System;

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }
    }
}
