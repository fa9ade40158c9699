/*
 * Streams a randomly drifting number to an Excel observer on a timer. Subscribe keeps the observer
 * and starts a timer that first fires after 100 ms, then repeats at the parsed interval. Each tick
 * builds on the last value sent, and Dispose stops the ticks.
 */
using System;
using System.Threading;
using AESpcNET;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Integration;

public class RandomSubscriber : ObservableSubscriber
{
    /// <summary>
    /// Flips between 0 and 1 on every tick, so ticks alternate between adding and subtracting.
    /// </summary>
    private int Signal;
    private object _milliseconds = 0;
    private Random _random = new Random();
    private double _result;

    public RandomSubscriber(object milliseconds)
    {
        _milliseconds = milliseconds;
    }

    public override IDisposable Subscribe(IExcelObserver observer)
    {
        try
        {
            _observer = observer;

            var milliseconds = DataParser.ToInt32(_milliseconds, 300);
            _timer = new System.Threading.Timer(TimerCallback, null, 100, milliseconds);
        }
        catch (Exception exception)
        {
            Log.Error(exception, false);
        }

        return this;
    }

    public override void Dispose()
    {
        if (_timer != null)
        {
            // Halts pending callbacks before the timer is disposed.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _timer.Dispose();
            _timer = null;
        }
    }

    public override void Connect(BoolResponseCallback connectionCallback = null)
    {
    }

    public override void Disconnect()
    {
    }

    /// <summary>
    /// Hidden string: declared where the code names it; its text is not in the project.
    /// </summary>
    internal static string Ⴍ(int a, int b, int key, int check) => null;

    private void TimerCallback(object state)
    {
        double result = default;

        try
        {
            // A zero last value, as on the first tick, is replaced by a new integer from 1 to 49.
            if (_result != 0)
            {
                result = _result;
            }
            else
            {
                result = _random.Next(1, 50);
            }

            // For example, a start of 20 plus 0.4 gives 20.4, and the next tick minus 0.7 gives
            // 19.7.
            if (Signal == 0)
            {
                result += _random.NextDouble();
                Signal++;
            }
            else
            {
                result -= _random.NextDouble();
                Signal--;
            }

            _observer.OnNext($"{result}");

            // Saved only after OnNext succeeds, so if the tick throws, the previous value is kept.
            _result = result;
        }
        catch (Exception exception)
        {
            Log.Error(exception, false);
        }
    }
}
