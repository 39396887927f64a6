/*
 * Defines user messages as text with a severity, with Info, Warning and Error fixing the severity
 * and the exception forms taking the exception's Message. MessageLog gathers messages in order,
 * each with an optional file. WriteTo then sends the title, the summary and every entry to a
 * handler, and it sends nothing at all when no message was added.
 */
using System;
using System.Collections.Generic;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;

namespace Autodesk.DataManagement.Addin.Framework.Services.Messaging
{
    /// <summary>
    /// A text for the user, with its severity.
    /// </summary>
    public class Message
    {
        public Message(string text, Currency.Messaging.Type type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; private set; }
        public Currency.Messaging.Type Type { get; private set; }
    }

    public class Info : Message
    {
        public Info(string text)
            : base(text, Currency.Messaging.Type.INFO)
        {
        }
    }

    public class Warning : Message
    {
        public Warning(string text)
            : base(text, Currency.Messaging.Type.WARNING)
        {
        }

        /// <summary>
        /// Only the exception's Message is kept, not the exception, and a null exception throws
        /// here.
        /// </summary>
        public Warning(Exception exception)
            : this(exception.Message)
        {
        }
    }

    public class Error : Message
    {
        public Error(string text)
            : base(text, Currency.Messaging.Type.ERROR)
        {
        }

        public Error(Exception exception)
            : this(exception.Message)
        {
        }
    }

    /// <summary>
    /// An error about a local file.
    /// </summary>
    public class LocalError : Error
    {
        /// <summary>
        /// Appends the exception text after a colon, e.g. LocalError("Cannot save", new
        /// IOException("Disk full")) gives "Cannot save: Disk full".
        /// </summary>
        public LocalError(string text, Exception exception = null)
            : base(exception == null ? text : text + ": " + exception.Message)
        {
        }
    }

    /// <summary>
    /// Collects the messages of a workflow, each with its file, and writes them to a handler.
    /// </summary>
    public class MessageLog : ILog
    {
        /// <summary>
        /// Entries keep the order they were added in; the file part is null for messages without a
        /// file.
        /// </summary>
        private readonly List<Tuple<IFile, Message>> _entries = new List<Tuple<IFile, Message>>();

        public bool HasKey { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }

        public void Add(IFile file, Message message)
        {
            _entries.Add(Tuple.Create(file, message));
        }

        public void Add(Message message)
        {
            Add(null, message);
        }

        /// <summary>
        /// Writes the title, the summary and each message to the handler, when there are messages.
        /// </summary>
        public void WriteTo(IHandler handler)
        {
            // With no entries even the title and summary are left out.
            if (_entries.Count == 0)
            {
                return;
            }
            // The title and summary go out as INFO and are skipped when null.
            if (Title != null)
            {
                handler.Output(Title, Currency.Messaging.Type.INFO);
            }
            if (Summary != null)
            {
                handler.Output(Summary, Currency.Messaging.Type.INFO);
            }
            foreach (Tuple<IFile, Message> entry in _entries)
            {
                Message message = entry.Item2;
                // Prefixes the file's path as stored, e.g. a File at /w/a.dwg with Error("locked")
                // gives "/w/a.dwg: locked" at ERROR severity.
                string text = entry.Item1 != null ? entry.Item1.FullPathName + ": " + message.Text : message.Text;
                handler.Output(text, message.Type);
            }
        }
    }
}
