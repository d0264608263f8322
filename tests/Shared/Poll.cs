using System;
using System.Threading;

/// <summary>Waiting in the tests for what another thread or process delivers.</summary>
internal static class Poll
{
    /// <summary>The first value poll gives that is not null, asked every 50 ms for ten seconds; else null.</summary>
    public static T Await<T>(Func<T> poll) where T : class
    {
        for (int i = 0; i < 200; i++)
        {
            T value = poll();
            if (value != null)
                return value;
            Thread.Sleep(50);
        }
        return null;
    }
}
