using System;
using System.IO;
using Xunit;

// The plug-in and the stand-ins keep static state, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeakRoulette.Tests
{
    /// <summary>Collects what is written to the console (the plug-in's log) while it lives.</summary>
    sealed class ConsoleCapture : IDisposable
    {
        readonly TextWriter _previous = Console.Out;
        readonly StringWriter _writer = new StringWriter();

        public ConsoleCapture()
        {
            Console.SetOut(_writer);
        }

        public string Text => _writer.ToString();

        public void Dispose()
        {
            Console.SetOut(_previous);
        }
    }
}
