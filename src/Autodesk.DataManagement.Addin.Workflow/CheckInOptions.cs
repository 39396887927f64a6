/*
 * Holds the check-in choices, defaulting to no comment, no kept check-out, no close-and-delete and
 * no publishing.
 */
namespace Autodesk.DataManagement.Addin.Workflow
{
    public class CheckInOptions
    {
        public CheckInOptions()
        {
            Comment = null;
            KeepCheckOut = false;
            CloseAndDeleteWorkingCopy = false;
            PublishOption = PublishOptions.No;
        }
        
        public string Comment { get; set; }
        public bool KeepCheckOut { get; set; }
        public bool CloseAndDeleteWorkingCopy { get; set; }

        public enum PublishOptions
        {
            No,
            Yes,
            YesToAll
        }

        public PublishOptions PublishOption { get; set; }
        /// <summary>
        /// YesToAll always requires a visualization, Yes only when isSelected is true, and No
        /// never, since &amp;&amp; binds before ||.
        /// </summary>
        public bool RequireVisualization(bool isSelected)
        {
            return PublishOption == PublishOptions.YesToAll || isSelected && PublishOption == PublishOptions.Yes;
        }
    }
}
