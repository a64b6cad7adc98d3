/*
 * Counts nested Suspend calls, so suspension ends only after an equal number of Resume calls.
 * Extra Resume calls are clamped at zero: Suspend, Resume, Resume leaves 0, and one later Suspend
 * suspends at once.
 */
using System.Reflection;

namespace CommonUtilities
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class SuspendManager
    {
        int _counter;          // 小于0是Suspend的状态，等于0是Resume的状态

        public void Suspend()
        {
            _counter--;
        }

        public void Resume()
        {
            _counter++;

            if (_counter > 0)
            {
                _counter = 0;
            }
        }

        public bool IsSuspended => _counter < 0;
    }
}
