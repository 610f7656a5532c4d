// Stand-in for the outside library's drift-free timer: ticks at first delay + n × interval from its creation.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SoldeNiaTools
{
    public class PrecisionTimer
    {
        /// <summary>Starts at once; Tick is raised on a pool thread.</summary>
        public PrecisionTimer(TimeSpan firstDelay, TimeSpan interval)
        {
            var clock = Stopwatch.StartNew();
            Task.Run(async () => {
                for (var next = firstDelay; ; next += interval) {
                    var wait = next - clock.Elapsed;
                    if (wait > TimeSpan.Zero) await Task.Delay(wait);
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public event EventHandler Tick;
    }
}
