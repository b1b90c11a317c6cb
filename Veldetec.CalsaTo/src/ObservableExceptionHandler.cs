/*
 * Observer that logs each exception it receives, through OnNext or OnError, as fatal via the
 * static Serilog logger; completion does nothing.
 */
using System;
using ReactiveUI;
using Serilog;

namespace Veldetec.CalsaTo;

public class ObservableExceptionHandler
    : IObserver<Exception>
{
    public void OnNext(Exception value)
    {
        Serilog.Log.Fatal(value, "Something very bad happened");
    }

    public void OnError(Exception error)
    {
        Serilog.Log.Fatal(error, "Something very bad happened");
    }

    public void OnCompleted()
    {
    }
}
