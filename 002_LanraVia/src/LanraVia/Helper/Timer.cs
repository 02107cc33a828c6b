/*
 * Runs a callback on the thread pool after dueTime milliseconds and then every period
 * milliseconds, until Dispose cancels the token this class inherits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanraVia.Helper
{
	public sealed class Timer : CancellationTokenSource, IDisposable
	{
		public Timer(TimerCallback callback, object state, int dueTime, int period)
		{
			// Cancelling before dueTime cancels this delay, and OnlyOnRanToCompletion then keeps
			// the loop from ever starting.
			Task.Delay(dueTime, Token).ContinueWith(async (t, s) =>
			{
				var tuple = (Tuple<TimerCallback, object>)s;

				while (true)
				{
					if (IsCancellationRequested)
						break;

					Task.Run(() => tuple.Item1(tuple.Item2));
					await Task.Delay(period);
				}

			}, Tuple.Create(callback, state),
									CancellationToken.None,
									TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
									TaskScheduler.Default);
		}

		public new void Dispose()
		{
			base.Cancel();
		}
	}
}
