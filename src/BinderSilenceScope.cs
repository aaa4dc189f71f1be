/*
 * Counts open scopes per thread, so nested scopes keep IsSilenced true until the last one is
 * disposed. Each scope decrements once, on the thread disposing it, and the count never drops
 * below zero.
 */
using System;
using System.Threading;

namespace TaskReport
{
    public class BinderSilenceScope : IDisposable
    {
        private static readonly ThreadLocal<int> _count = new ThreadLocal<int>(() => 0);

        private bool _disposed;

        public static bool IsSilenced => _count.Value > 0;

        public BinderSilenceScope()
        {
            _count.Value++;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _count.Value--;
                if (_count.Value < 0)
                    _count.Value = 0;
                _disposed = true;
            }
        }
    }
}
