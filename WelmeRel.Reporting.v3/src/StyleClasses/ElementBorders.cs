/*
 * Groups one BorderDefinition for each side of an element; a side that is never assigned stays
 * null.
 */
namespace WelmeRel.Reporting.v3.StyleClasses
{
    public class ElementBorders
    {
        public BorderDefinition Top
        {
            get;
            set;
        }
        public BorderDefinition Bottom
        {
            get;
            set;
        }
        public BorderDefinition Left
        {
            get;
            set;
        }
        public BorderDefinition Right
        {
            get;
            set;
        }
    }
}
