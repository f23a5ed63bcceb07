using MViewer.Bootloader.Model.Core;
using MViewer.Bootloader.Services.Device;
using System;
using System.Buffers.Binary;
using System.Reactive.Subjects;
using MViewer.Bootloader.Extensions;
using System.Runtime.CompilerServices;

namespace MViewer.Bootloader.Services.Commands
{
    /// <summary>
    /// Command that performs verification of firmware or memory map against board's copy.
    /// </summary>
    public partial class VerificationCommand : FlashCommand<FlashCommandEventArgs, CommandResult>
    {
        /// <summary>
        /// Starts at zero so a late subscriber still sees the current verification progress.
        /// </summary>
        private readonly BehaviorSubject<int> _progressChangedSubject = new BehaviorSubject<int>(0);

        /// <summary>
        /// Exposes the subject as a read-only observable.
        /// </summary>
        public override IObservable<int> ProgressChanged => _progressChangedSubject;
    }
}
