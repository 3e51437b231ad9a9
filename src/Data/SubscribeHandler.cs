/*
 * Relays string messages to subscribers through two events; OneTime and Subscribe only raise their
 * event and do nothing when no handler is attached.
 */
using System;

namespace Welrodex.Client.Lib.Data;

public class SubscribeHandler
{
    public static class SystemMessages
    {
        public const string CustomSolution = "/CustomSolution?embed=true";
    }

    public event Action<string> OneTimeCalled;

    public void OneTime(string message)
    {
        OneTimeCalled?.Invoke(message);
    }

    public event Action<string> OnSubscribeCalled;

    public void Subscribe(string message)
    {
        OnSubscribeCalled?.Invoke(message);
    }
}
