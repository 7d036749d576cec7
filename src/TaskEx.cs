using System;
using System.Threading.Tasks;

namespace Updata
{
    // TaskEx: 交給 Task.Run 與 Task.Delay
    public static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }

        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }
    }
}
