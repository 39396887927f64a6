using Autodesk.DataManagement.Addin.Framework.Services.Messaging;

namespace Autodesk.DataManagement.Addin.Framework.Currency.Messaging
{
    public enum Type
    {
        INFO,
        WARNING,
        ERROR
    }

    /// <summary>
    /// Shows messages to the user.
    /// </summary>
    public interface IHandler
    {
        void Output(string message, Type type);
        void Output(Message message);
    }

    /// <summary>
    /// Messages a workflow collects while it runs.
    /// </summary>
    public interface ILog
    {
        bool HasKey { get; set; }
        string Title { get; set; }
        string Summary { get; set; }
        void Add(IFile file, Message message);
        void Add(Message message);
    }
}
