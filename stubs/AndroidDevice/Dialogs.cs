// Part of the device that plays an Android phone: the system's dialogs waiting for the person. Pages
// ask for alerts, action sheets and prompts; the app's plugins ask for a permission or a photo. Each
// is answered with a line of text (or dismissed with the back key).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.Media;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    public enum DialogKind
    {
        Alert,
        ActionSheet,
        Prompt,
        Permission,
        TakePhoto,
        PickPhoto,
    }

    public abstract class Dialog
    {
        private int _answered;

        protected Dialog(DialogKind kind, string title, string message, IEnumerable<string> choices)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Choices = (choices ?? Enumerable.Empty<string>()).Where(choice => choice != null).ToArray();
        }

        public DialogKind Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// The buttons, in the order shown and numbered from 1 (none for prompts and photos).
        /// </summary>
        public IReadOnlyList<string> Choices { get; }

        public bool IsAnswered => _answered != 0;

        /// <summary>
        /// How to answer, shown under the dialog.
        /// </summary>
        protected abstract string Hint { get; }

        /// <summary>
        /// Completes the dialog with the person's answer; throws ArgumentException for an answer
        /// the dialog doesn't take. Called on the main thread.
        /// </summary>
        internal void Answer(string answer)
        {
            if (IsAnswered)
                throw new InvalidOperationException("The dialog was answered already.");
            var complete = Resolve(answer?.Trim() ?? string.Empty);
            _answered = 1;
            complete();
        }

        /// <summary>
        /// The back key: the dialog is cancelled.
        /// </summary>
        internal void Dismiss()
        {
            if (IsAnswered)
                return;
            _answered = 1;
            Cancel();
        }

        /// <summary>
        /// Checks the answer and returns what completes the dialog with it.
        /// </summary>
        protected abstract Action Resolve(string answer);

        protected abstract void Cancel();

        /// <summary>
        /// The number or the text (case-insensitive) of one of the choices; null if none.
        /// </summary>
        protected string MatchChoice(string answer)
        {
            if (int.TryParse(answer, out var number) && number >= 1 && number <= Choices.Count)
                return Choices[number - 1];
            return Choices.FirstOrDefault(choice => string.Equals(choice, answer, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.Append("  ** ").Append(KindName).Append(" **");
            if (!string.IsNullOrEmpty(Title))
                text.Append(' ').Append(Title);
            text.AppendLine();
            if (!string.IsNullOrEmpty(Message))
            {
                foreach (var line in Message.Split('\n'))
                    text.Append("     ").AppendLine(line.TrimEnd('\r'));
            }
            for (var i = 0; i < Choices.Count; i++)
                text.Append("     (").Append(i + 1).Append(") ").AppendLine(Choices[i]);
            text.Append("     -> ").Append(Hint);
            return text.ToString();
        }

        private string KindName
        {
            get
            {
                switch (Kind)
                {
                    case DialogKind.ActionSheet: return "action sheet";
                    case DialogKind.Prompt: return "prompt";
                    case DialogKind.Permission: return "permission request";
                    case DialogKind.TakePhoto: return "camera";
                    case DialogKind.PickPhoto: return "gallery";
                    default: return "alert";
                }
            }
        }
    }

    public sealed class AlertDialog : Dialog
    {
        private readonly AlertArguments _arguments;

        internal AlertDialog(AlertArguments arguments)
            : base(DialogKind.Alert, arguments.Title, arguments.Message, new[] { arguments.Accept, arguments.Cancel })
        {
            _arguments = arguments;
        }

        protected override string Hint => _arguments.Accept == null
            ? "answer with the button's number or text, or an empty line"
            : "answer with a button's number or text";

        protected override Action Resolve(string answer)
        {
            // An alert with one button also closes with an empty line.
            if (_arguments.Accept == null && answer.Length == 0)
                return () => _arguments.SetResult(false);

            var choice = MatchChoice(answer);
            if (choice == null)
            {
                var lower = answer.ToLowerInvariant();
                if (lower == "yes" || lower == "y" || lower == "ok")
                    choice = _arguments.Accept ?? _arguments.Cancel;
                else if (lower == "no" || lower == "n" || lower == "cancel")
                    choice = _arguments.Cancel;
            }
            if (choice == null)
                throw new ArgumentException($"'{answer}' is not one of the alert's buttons.");
            var accepted = choice == _arguments.Accept;
            return () => _arguments.SetResult(accepted);
        }

        protected override void Cancel() => _arguments.SetResult(false);
    }

    public sealed class ActionSheetDialog : Dialog
    {
        private readonly ActionSheetArguments _arguments;

        internal ActionSheetDialog(ActionSheetArguments arguments)
            : base(DialogKind.ActionSheet, arguments.Title, null,
                (arguments.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { arguments.Destruction, arguments.Cancel }))
        {
            _arguments = arguments;
        }

        protected override string Hint => "answer with a button's number or text; an empty line cancels";

        protected override Action Resolve(string answer)
        {
            if (answer.Length == 0)
                return Cancel;
            var choice = MatchChoice(answer);
            if (choice == null)
                throw new ArgumentException($"'{answer}' is not one of the action sheet's buttons.");
            return () => _arguments.SetResult(choice);
        }

        protected override void Cancel() => _arguments.SetResult(_arguments.Cancel);
    }

    public sealed class PromptDialog : Dialog
    {
        private readonly PromptArguments _arguments;

        internal PromptDialog(PromptArguments arguments)
            : base(DialogKind.Prompt, arguments.Title, arguments.Message, null)
        {
            _arguments = arguments;
        }

        protected override string Hint =>
            $"type the text and it is accepted ({_arguments.Accept}); an empty line is {_arguments.Cancel}";

        protected override Action Resolve(string answer)
        {
            if (answer.Length == 0)
                return Cancel;
            if (_arguments.MaxLength >= 0 && answer.Length > _arguments.MaxLength)
                answer = answer.Substring(0, _arguments.MaxLength);
            return () => _arguments.SetResult(answer);
        }

        protected override void Cancel() => _arguments.SetResult(null);
    }

    public sealed class PermissionDialog : Dialog
    {
        private readonly TaskCompletionSource<bool> _result = new TaskCompletionSource<bool>();

        internal PermissionDialog(string permission)
            : base(DialogKind.Permission, "Allow alvaza to " + Describe(permission) + "?", null, new[] { "Allow", "Deny" })
        {
        }

        internal Task<bool> Result => _result.Task;

        protected override string Hint => "allow or deny";

        private static string Describe(string permission)
        {
            return permission == "LocationWhenInUse" ? "access this device's location while using the app" : "use " + permission;
        }

        protected override Action Resolve(string answer)
        {
            var lower = answer.ToLowerInvariant();
            if (lower == "1" || lower == "allow" || lower == "yes" || lower == "y")
                return () => _result.SetResult(true);
            if (lower == "2" || lower == "deny" || lower == "no" || lower == "n" || lower.Length == 0)
                return () => _result.SetResult(false);
            throw new ArgumentException($"'{answer}': answer allow or deny.");
        }

        protected override void Cancel() => _result.SetResult(false);
    }

    public sealed class PhotoDialog : Dialog
    {
        private readonly TaskCompletionSource<string> _result = new TaskCompletionSource<string>();

        internal PhotoDialog(MediaRequest request)
            : base(request.FromCamera ? DialogKind.TakePhoto : DialogKind.PickPhoto,
                request.FromCamera ? "The camera is open" : "Choose a photo", null, null)
        {
        }

        internal Task<string> Result => _result.Task;

        protected override string Hint => Kind == DialogKind.TakePhoto
            ? "the path of an image file the camera takes; an empty line cancels"
            : "the path of an image file to pick; an empty line cancels";

        protected override Action Resolve(string answer)
        {
            if (answer.Length == 0)
                return Cancel;
            var path = answer.Trim('"', '\'');
            if (!File.Exists(path))
                throw new ArgumentException($"There is no file {path}.");
            path = Path.GetFullPath(path);
            return () => _result.SetResult(path);
        }

        protected override void Cancel() => _result.SetResult(null);
    }
}
