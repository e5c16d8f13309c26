/*
 * String keys for step actions and for the id of the step under edit; each constant's value is the
 * same text as its name.
 */
namespace WelmeRel.SiteAdmin.WebUI.Content
{
    public static class Constants
    {
        public const string InsertBefore = "InsertBefore";
        public const string InsertStep = "InsertStep";
        public const string DeleteStep = "DeleteStep";
        public const string EditStep = "EditStep";
        public const string StepIdUnderEdit = "StepIdUnderEdit";
        public const string PreviewStep = "PreviewStep";
    }
}
