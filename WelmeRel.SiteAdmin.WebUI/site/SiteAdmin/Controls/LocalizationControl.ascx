<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.LocalizationControl" %>
<asp:CheckBox ID="cbUpdateLanguage" runat="server" Text="Update" Visible="false" /> Language <asp:DropDownList ID="DropDownListLanguage" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdateMeasurement" runat="server" Text="Update" Visible="false" /> Measurement <asp:DropDownList ID="DropDownListMeasurement" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdateTimeZone" runat="server" Text="Update" Visible="false" /> Time zone <asp:DropDownList ID="DropDownListTimeZone" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdateCulture" runat="server" Text="Update" Visible="false" /> Culture <asp:DropDownList ID="DropDownListCulture" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdatePaperSize" runat="server" Text="Update" Visible="false" /> Paper size <asp:DropDownList ID="DropDownListPaperSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdateMapLanguage" runat="server" Text="Update" Visible="false" /> Map language <asp:TextBox ID="TextBoxMapLanguage" runat="server" AutoPostBack="true" OnTextChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdateGeocoder" runat="server" Text="Update" Visible="false" /> Geocoder <asp:DropDownList ID="DropDownListGeocoder" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdateGeocoderLanguageKey" runat="server" Text="Update" Visible="false" /> Geocoder language key <asp:TextBox ID="TextBoxGeocoderLanguageKey" runat="server" AutoPostBack="true" OnTextChanged="Value_Changed" />
<asp:CheckBox ID="cbUpdateGeocoderAddressFormatTemplate" runat="server" Text="Update" Visible="false" /> Geocoder address format <asp:TextBox ID="TextBoxGeocoderAddressFormatTemplate" runat="server" AutoPostBack="true" OnTextChanged="Value_Changed" />
<asp:PlaceHolder ID="PlaceHolderPluginable" runat="server" />
