using Privitix.Nmea;

namespace WelmeRel.Online.Command
{
    /// <summary>
    /// Creates a FRCMD command that represents an Android-like notification. Basically adds a builder
    /// around the Sentence collection in the base class.
    /// </summary>
    public class NotifyCmdBuilder : FRCMD
    {
        /// <summary>
        /// Constructor accepting destination, url and a message.
        /// </summary>
        public NotifyCmdBuilder(ROUTE route, string url, string message)
            : base(null, "_Notify", ParameterType.Nmea, 0, null)
        {
            // The route is set before any sentences are added, so it goes out with the command.
            SetRoute(route);
            
            // Url and Message are always added first; the optional values that follow appear in
            // the order the builder methods are called.
            AddSentence(new FRVAL("Url", url));
            AddSentence(new FRVAL("Message", message));
        }

        /// <summary>
        /// Add a category.
        /// </summary>
        public NotifyCmdBuilder AddCategory(string category)
        {
            // Each builder method returns this so calls can be chained, and calling one twice adds
            // a second sentence instead of replacing the first.
            AddSentence(new FRVAL("Category", category));
            return this;
        }

        /// <summary>
        /// Add a title.
        /// </summary>
        public NotifyCmdBuilder AddTitle(string strTitle)
        {
            AddSentence(new FRVAL("Title", strTitle));
            return this;
        }

        /// <summary>
        /// Add a urgeny.
        /// </summary>
        public NotifyCmdBuilder AddUrgency(int urgency)
        {
            AddSentence(new FRVAL("Urgency", urgency));
            return this;
        }


        /// <summary>
        /// Make unique.
        /// </summary>
        public NotifyCmdBuilder MakeUnique()
        {
            AddSentence(new FRVAL("Unique", true));
            return this;
        }
    }
}
