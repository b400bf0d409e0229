// Stand-in for the dialogs Android shows for Page.DisplayAlert/DisplayActionSheet/DisplayPromptAsync: each
// request (sent through MessagingCenter) waits in Dialogs.Pending until a test or a run answers it as the
// user would, with DialogRequest.Answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public enum DialogKind
    {
        Alert,
        ActionSheet,
        Prompt
    }

    public sealed class DialogRequest
    {
        private readonly Action<string> _answer;

        internal DialogRequest(DialogKind kind, Page page, Action<string> answer)
        {
            Kind = kind;
            Page = page;
            _answer = answer;
        }

        public DialogKind Kind { get; }
        public Page Page { get; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string Destruction { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; } = new string[0];
        public string Placeholder { get; internal set; }
        public string InitialValue { get; internal set; }
        public bool IsAnswered { get; private set; }

        // What the user does: an alert's button label (Accept gives true, anything else or null false),
        // an action sheet's button label (null: dismissed), a prompt's entered text (null: cancelled).
        public void Answer(string choice)
        {
            lock (Dialogs.Sync)
            {
                if (IsAnswered)
                {
                    throw new InvalidOperationException("The dialog was already answered.");
                }
                IsAnswered = true;
                Dialogs.PendingList.Remove(this);
            }
            _answer(choice);
        }

        public override string ToString()
        {
            var buttons = new[] { Accept, Cancel, Destruction }.Concat(Buttons).Where(b => b != null);
            return $"{Kind}: {Title} | {Message} [{string.Join(" / ", buttons)}]";
        }
    }

    public static class Dialogs
    {
        internal static readonly object Sync = new object();
        internal static readonly List<DialogRequest> PendingList = new List<DialogRequest>();
        private static readonly SemaphoreSlim s_arrived = new SemaphoreSlim(0);
        private static readonly object s_subscriber = new object();
        private static bool s_listening;

        // Unanswered requests, oldest first.
        public static IReadOnlyList<DialogRequest> Pending
        {
            get
            {
                lock (Sync)
                {
                    return PendingList.ToList();
                }
            }
        }

        public static event EventHandler<DialogRequest> Requested;

        // The oldest unanswered request, waiting up to the timeout for one; null if none came.
        public static async Task<DialogRequest> NextAsync(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (true)
            {
                var next = Pending.FirstOrDefault();
                var left = until - DateTime.UtcNow;
                if (next != null || left <= TimeSpan.Zero)
                {
                    return next;
                }
                await s_arrived.WaitAsync(left < TimeSpan.FromMilliseconds(100) ? left : TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
            }
        }

        internal static void Listen()
        {
            if (s_listening)
            {
                return;
            }
            s_listening = true;
            // Android's platform shows a native dialog for each of these messages; here each
            // alert, action sheet or prompt only becomes a pending DialogRequest, and the task
            // awaited by DisplayAlert, DisplayActionSheet or DisplayPromptAsync completes only
            // when Answer is called on it.
            MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, args) =>
                Add(new DialogRequest(DialogKind.Alert, page, choice => args.SetResult(choice != null && choice == args.Accept))
                {
                    Title = args.Title, Message = args.Message, Accept = args.Accept, Cancel = args.Cancel
                }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_subscriber, Page.ActionSheetSignalName, (page, args) =>
                Add(new DialogRequest(DialogKind.ActionSheet, page, args.SetResult)
                {
                    Title = args.Title, Cancel = args.Cancel, Destruction = args.Destruction, Buttons = (args.Buttons ?? new string[0]).ToList()
                }));
            MessagingCenter.Subscribe<Page, PromptArguments>(s_subscriber, Page.PromptSignalName, (page, args) =>
                Add(new DialogRequest(DialogKind.Prompt, page, args.SetResult)
                {
                    Title = args.Title, Message = args.Message, Accept = args.Accept, Cancel = args.Cancel,
                    Placeholder = args.Placeholder, InitialValue = args.InitialValue
                }));
        }

        private static void Add(DialogRequest request)
        {
            lock (Sync)
            {
                PendingList.Add(request);
            }
            s_arrived.Release();
            Requested?.Invoke(null, request);
        }
    }
}
