using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model.Core;
using System;
using System.Buffers.Binary;
using System.Reactive.Subjects;

namespace MViewer.Bootloader.Services.Commands
{
    public partial class FirmwareCommand : FlashCommand<FlashCommandEventArgs, CommandResult>
    {
        private const int StartTimeoutMilliseconds = 30000;
        private const int CompleteTimeoutMilliseconds = 15000;
        private const int NoProgressTimeoutMilliseconds = 10000;
        private const int MaxConsecutiveBlockFailures = 10;
        private const int FailedReadDelayMilliseconds = 10;

        /// <summary>
        /// Starts at zero so a subscriber that attaches before the first block is sent still
        /// receives a value at once.
        /// </summary>
        private readonly BehaviorSubject<int> _progressChangedSubject = new BehaviorSubject<int>(0);

        /// <summary>
        /// Exposes the subject as a plain observable so callers can observe progress but cannot
        /// push values into it.
        /// </summary>
        public override System.IObservable<int> ProgressChanged => _progressChangedSubject;
    }
}
