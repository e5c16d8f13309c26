namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class LocalizationControl
    {
        protected global::System.Web.UI.WebControls.CheckBox cbUpdateLanguage;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListLanguage;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdateMeasurement;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListMeasurement;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdateTimeZone;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListTimeZone;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdateCulture;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListCulture;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdatePaperSize;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListPaperSize;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdateMapLanguage;

        protected global::System.Web.UI.WebControls.TextBox TextBoxMapLanguage;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdateGeocoder;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListGeocoder;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdateGeocoderLanguageKey;

        protected global::System.Web.UI.WebControls.TextBox TextBoxGeocoderLanguageKey;

        protected global::System.Web.UI.WebControls.CheckBox cbUpdateGeocoderAddressFormatTemplate;

        protected global::System.Web.UI.WebControls.TextBox TextBoxGeocoderAddressFormatTemplate;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolderPluginable;
    }
}
