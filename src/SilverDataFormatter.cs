/*
 * Turns BusinessEntityProperty values into display text and HTML. FormatValue picks a format by
 * data type, preferring the property's own ValueFormat over the solution-wide formats set through
 * the SilverSolution format properties. PrepareUIValue fills the property's UIValue and LinkValue,
 * reusing FormatValue for dates and adding anchors, mailto links, hashtag search links, read-more
 * popups and Google Calendar links. When ControllerName and ControllerID are both set, links that
 * point at that controller and ID are not rendered, and file download links are enabled. A
 * formatter instance keeps a counter across calls so popups get distinct ids, and it collects date
 * formatting errors in its own list.
 */
using System;
using System.Globalization;
using System.Net;
using Silver.Rules.Interfaces;
using System.Text.RegularExpressions;

namespace Silver.BusinessEntities
{
    public class SilverDataFormatter
    {
        /// <summary>
        /// Solution-wide fallback formats, used only when a property's mapping has no ValueFormat
        /// of its own. An empty string means no fallback: the raw ValueToString is used, or for
        /// floats fixed-point output with the mapping's precision.
        /// </summary>
        private string silverSolutionFloatFormat = "";
        private string silverSolutionDateFormat = "";
        private string silverSolutionDateTimeFormat = "";
        private string silverSolutionTimeFormat = "";
        /// <summary>
        /// Context of the current controller record. SuppressUrl and the file-download link act
        /// only when both controllerName and controllerID are non-empty; controllerName also goes
        /// into hashtag search links.
        /// </summary>
        private string controllerName = "";
        private string controllerID = "";
        /// <summary>
        /// Placed into the DynamicDownload.aspx query string built for file-uploader properties.
        /// </summary>
        private string solutionName = "";
        private string businessEntityName = "";
        /// <summary>
        /// Incremented once per read-more popup, so the popup divs get ids completeText0,
        /// completeText1 and so on for the lifetime of this formatter.
        /// </summary>
        private int completeTextDivCount = 0;
        /// <summary>
        /// Optional; when it is null, GetTranslation returns the English term unchanged.
        /// </summary>
        private Silver.Core.Interfaces.ITranslation translation = null;
        /// <summary>
        /// Collects the messages of exceptions caught while PrepareUIValue formats datetime, date
        /// and time values.
        /// </summary>
        private Silver.Core.Errors errors = new Silver.Core.Errors();

        /// <summary>
        /// Returns plain display text, not HTML-encoded, for a property. A configured lookup takes
        /// priority over the data type, so the lookup value's text is shown instead of the raw
        /// value.
        /// </summary>
        public string FormatValue(BusinessEntityProperty property)
        {
            String result = "";
            // A null value and a value whose text is empty both give an empty string, before any
            // lookup or type check.
            if (property.Value == null || property.Value.ToString().Length == 0)
            {
                result = "";
            }
            else
            {
                if (property.Mapping.Label.LookUp != null)
                {
                    result = (property.LookUpValue != null ? property.LookUpValue.ToString() : "");
                }
                else
                {
                    // Data type names are compared lower-cased, so String and string take the same
                    // branch; unknown types fall through to ValueToString.
                    switch (property.Mapping.DataType.ToLower())
                    {
                        case "string":
                            if (property.Mapping.Base.ValueFormat.Length > 0)
                            {
                                // The mapping format becomes the format part of a composite item;
                                // for example, ValueFormat N2 builds "{0:N2}".
                                result = (String.Format("{0:" + property.Mapping.Base.ValueFormat + "}", property.Value));
                            }
                            else
                            {
                                result = (property.ValueToString);
                            }
                            break;
                        case "guid":
                            result = (property.ValueToString);
                            break;
                        case "int":
                            if (property.Mapping.Base.ValueFormat.Length > 0)
                            {
                                // The text is parsed back to int so that numeric format strings
                                // apply: ValueFormat D5 turns 42 into 00042. int.Parse throws
                                // FormatException when the text is not an integer, and nothing in
                                // this case catches it.
                                result = (String.Format("{0:" + property.Mapping.Base.ValueFormat + "}", int.Parse(property.ValueToString)));
                            }
                            else
                            {
                                result = (property.ValueToString);
                            }
                            break;
                        case "float":
                            // An empty ValueToString is replaced by 0 on the property itself, so
                            // this method can change the property's Value.
                            if (property.ValueToString.Length < 1)
                            {
                                property.Value = 0;
                            }

                            // Currency takes precedence over any ValueFormat and uses the current
                            // culture's currency symbol with two decimals.
                            if (property.Mapping.Input.IsCurrency)
                            {
                                result = String.Format("{0:C2}", property.Value);
                            }
                            else
                            {
                                // A property-level format is applied with the nl-NL culture, so
                                // the separators are Dutch: format N2 turns 1234.5 into 1.234,50.
                                if (property.Base.Mapping.ValueFormat.Length > 0)
                                {
                                    float floatValue;
                                    floatValue = Convert.ToSingle(property.Value);
                                    result = floatValue.ToString(property.Base.Mapping.ValueFormat, CultureInfo.GetCultureInfoByIetfLanguageTag("nl-NL"));
                                }
                                else
                                {
                                    // The solution-wide format is applied after float.Parse of
                                    // ValueToString, which uses the current culture's separators.
                                    if (this.silverSolutionFloatFormat.Length > 0)
                                    {
                                        result = (String.Format("{0:" + this.silverSolutionFloatFormat + "}", float.Parse(property.ValueToString)));
                                    }
                                    else
                                    {
                                        // The last fallback is fixed-point output with
                                        // PrecisionValue decimals. A fresh NumberFormatInfo uses
                                        // '.' as the decimal separator, so 3.14159 with precision
                                        // 2 gives 3.14.
                                        result = (String.Format(new NumberFormatInfo { NumberDecimalDigits = property.Mapping.Input.PrecisionValue }, "{0:F}", property.Value));
                                    }
                                }
                            }
                            break;
                        case "datetime":
                            // For all three date types the precedence is the property's
                            // ValueFormat, then the matching solution format, then ValueToString.
                            // When a format applies and Value is not a DateTime, the cast throws,
                            // the exception is caught, and the result stays an empty string.
                            try
                            {
                                if (property.Mapping.Base.ValueFormat.Length > 0)
                                {
                                    result = (((DateTime)property.Value).ToString(property.Mapping.Base.ValueFormat));
                                }
                                else
                                {
                                    if (this.silverSolutionDateTimeFormat.Length > 0)
                                    {
                                        result = (((DateTime)property.Value).ToString(this.silverSolutionDateTimeFormat));
                                    }
                                    else
                                    {
                                        //Nothing was chosen;
                                        result = property.ValueToString;
                                    }
                                }
                            }
                            catch (Exception e)
                            {

                            }
                            break;
                        // Same precedence as datetime, with the solution date format as the
                        // fallback.
                        case "date":
                            try
                            {
                                if (property.Mapping.Base.ValueFormat.Length > 0)
                                {
                                    result = (((DateTime)property.Value).ToString(property.Mapping.Base.ValueFormat));
                                }
                                else
                                {
                                    if (this.silverSolutionDateFormat.Length > 0)
                                    {
                                        result = (((DateTime)property.Value).ToString(this.silverSolutionDateFormat));
                                    }
                                    else
                                    {
                                        //Nothing was chosen;
                                        result = property.ValueToString;
                                    }
                                }
                            }
                            catch (Exception e)
                            {

                            }
                            break;

                        // Same precedence as datetime, with the solution time format as the
                        // fallback.
                        case "time":
                            try
                            {
                                if (property.Mapping.Base.ValueFormat.Length > 0)
                                {
                                    result = (((DateTime)property.Value).ToString(property.Mapping.Base.ValueFormat));
                                }
                                else
                                {
                                    if (this.silverSolutionTimeFormat.Length > 0)
                                    {
                                        result = (((DateTime)property.Value).ToString(this.silverSolutionTimeFormat));
                                    }
                                    else
                                    {
                                        //Nothing was chosen;
                                        result = property.ValueToString;
                                    }
                                }
                            }
                            catch (Exception e)
                            {

                            }
                            break;

                        default:
                            result = (property.ValueToString);
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the lookup text only when the mapping defines a lookup and the property has a
        /// lookup value; every other case gives an empty string. Unlike FormatValue, it ignores
        /// whether Value is empty.
        /// </summary>
        public string FormatLookupValue(BusinessEntityProperty property)
        {
            if (property.Mapping.Label.LookUp != null)
            {
                if (property.LookUpValue != null)
                    return property.LookUpValue.ToString();
            }
            return "";
        }

        /// <summary>
        /// Fills UIValue with HTML ready for display and LinkValue with a separate link URL. Both
        /// are reset first, so each call replaces earlier output. A property with a lookup value
        /// gets encoded lookup text plus an optional LinkValue. Otherwise a base rendering is
        /// built, and the data-type switch may then override it.
        /// </summary>
        public void PrepareUIValue(BusinessEntityProperty property)
        {
            property.UIValue = "";
            property.LinkValue = "";

            // On the lookup path the data-type switch below is never reached, so type-specific
            // formatting does not apply to lookup values.
            if (property.LookUpValue != null)
            {
                if (property.Mapping.Label.NavigateUrl != null)
                {
                    // The link is dropped when it leads to the current controller and ID; see
                    // SuppressUrl.
                    if (!SuppressUrl(property.NavigateUrl))
                    {
                        property.LinkValue = property.NavigateUrl;
                    }
                }

                if (property.Mapping.Base.ValueFormat.Length > 0)
                {
                    // Lookup text is formatted with the mapping format when there is one, and it
                    // is HTML-encoded either way.
                    property.UIValue = WebUtility.HtmlEncode(String.Format("{0:" + property.Mapping.Base.ValueFormat + "}", property.LookUpValue));
                }
                else
                {
                    property.UIValue = WebUtility.HtmlEncode(property.LookUpValue.ToString());
                }
            }
            else
            {
                // Non-lookup path: first comes a base rendering from ValueFormat, from a
                // navigation link or from the plain value; the switch below then overwrites
                // UIValue for most types.
                if (property.Mapping.Base.ValueFormat.Length > 0)
                {
                    // An inline style is added only when the mapping defines one and the property
                    // reports it applicable.
                    if (property.Mapping.Label.ControlStyleAttribute.Length > 0 && property.ControlStyleApplicable)
                        property.UIValue = "<span style='" + property.Mapping.Label.ControlStyleAttribute + "'>" + WebUtility.HtmlEncode(FormatValue(property)) + "</span>";
                    else
                        property.UIValue = WebUtility.HtmlEncode(FormatValue(property));
                }
                else
                {
                    if (!SuppressUrl(property.NavigateUrl))
                    {
                        property.LinkValue = property.NavigateUrl;
                    }

                    // An anchor is built only when NavigateUrl is non-empty and survived
                    // SuppressUrl; its href and its text are HTML-encoded.
                    if (property.LinkValue.Length > 0)
                    {
                        string hrefAttribute = "";
                        string targetAttribute = "";
                        string styleAttribute = "";

                        hrefAttribute = " href='" + WebUtility.HtmlEncode(property.LinkValue) + "'";
                        if (property.NavigateTarget.Length > 0) targetAttribute = " target='" + property.NavigateTarget + "'";
                        if (property.Mapping.Label.ControlStyleAttribute.Length > 0 && property.ControlStyleApplicable) styleAttribute = " style='" + property.Mapping.Label.ControlStyleAttribute + "'";
                        property.UIValue = "<a " + hrefAttribute + targetAttribute + styleAttribute + ">" + WebUtility.HtmlEncode(property.ValueToString) + "</a>";
                        // LinkValue is cleared once it sits inside the anchor. After this method,
                        // LinkValue stays non-empty only on the lookup path or for a file-uploader
                        // download link.
                        property.LinkValue = "";
                    }
                    else
                    {
                        if (property.Mapping.Label.ControlStyleAttribute.Length > 0 && property.ControlStyleApplicable) property.UIValue = "<span style='" + property.Mapping.Label.ControlStyleAttribute + "'>" + WebUtility.HtmlEncode(property.ValueToString) + "</span>";
                        else
                            property.UIValue = WebUtility.HtmlEncode(property.ValueToString);
                    }
                }



                // For strings other than file uploads, every branch assigns UIValue. The base
                // rendering above therefore survives only for file uploads, guid, unknown types,
                // ints lacking a value or a ValueFormat, floats with a null Value, and date types
                // whose Value is null or DBNull.
                switch (property.Mapping.DataType.ToLower())
                {
                    case "string":

                        // File uploads keep the base UIValue. When the value and the controller
                        // context are present, LinkValue points at DynamicDownload.aspx with the
                        // solution, controller, entity, record ID and the property name qualified
                        // by its base entity.
                        if (property.Mapping.Input.ControlType.ToLower() == "silverfileuploader")
                        {
                            if (0 < property.ValueToString.Length)
                            {
                                if ((this.controllerName.Length > 0) && (this.controllerID.Length > 0))
                                {
                                    property.LinkValue = "DynamicDownload.aspx?Solution=" + solutionName + "&Controller=" + controllerName + "&Entity=" + businessEntityName + "&ID=" +
                                        controllerID + "&Property=" + property.Mapping.Base.BaseEntityName + "." + property.Mapping.PropertyName;

                                }
                            }
                        }
                        else
                        {
                            Silver.Core.RegexUtilities Util = new Silver.Core.RegexUtilities();
                            // The value as HTML: encoded as text, except for an HTML box.
                            string valueText = (property.Mapping.Input.ControlType.ToLower() == "silverhtmlbox" ? property.ValueToString : WebUtility.HtmlEncode(property.ValueToString));

                            // An e-mail address takes priority over NavigateUrl and becomes a
                            // mailto anchor with target _blank.
                            if (Util.IsValidEmail(property.ValueToString))
                            {
                                property.UIValue = "<a href='mailto:" + valueText + "' target='_blank'>" + valueText + "</a>";
                            }
                            else
                            {
                                // NavigateUrl becomes the anchor href unless it points at the
                                // current controller and ID.
                                string propertyHrefAttribute = property.NavigateUrl;

                                if (SuppressUrl(propertyHrefAttribute))
                                {
                                    propertyHrefAttribute = "";
                                }

                                if (propertyHrefAttribute.Length > 0)
                                {
                                    if (property.NavigateTarget.Length > 0)
                                        property.UIValue = "<a href='" + WebUtility.HtmlEncode(propertyHrefAttribute) + "' target='" + property.NavigateTarget + "'>" +
                                            valueText + "</a>";
                                    else
                                        property.UIValue = "<a href='" + WebUtility.HtmlEncode(propertyHrefAttribute) + "'>" +
                                            valueText + "</a>";
                                }
                                else
                                {
                                    // Password text boxes never show their value; a fixed
                                    // placeholder is rendered instead.
                                    if (property.Mapping.Input.TextBoxPassword)
                                    {
                                        property.UIValue = "--";
                                    }
                                    else
                                    {
                                        // Long content, meaning more than 750 characters of raw
                                        // value in an HTML box or a multi-line text box, is shown
                                        // as a clickable preview plus a hidden full-text div that
                                        // the client-side showCompleteText function toggles.
                                        if ((property.Mapping.Input.ControlType.ToLower() == "silverhtmlbox" || property.Mapping.Input.TextBoxMultiLine) && property.ValueToString.Length > 750)
                                        {
                                            // Check for hashtag
                                            string searchFieldText = "";
                                            // For search fields, each line goes through
                                            // GetHashTag, which strips line breaks, and <br/> is
                                            // appended per line; otherwise the text keeps its own
                                            // line breaks.
                                            if (property.SearchField)
                                            {
                                                // "\r\n" is listed before "\n", so Windows line
                                                // endings split as one break and leave no stray
                                                // carriage return.
                                                string[] multipleLines = valueText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                                foreach (string multipleLine in multipleLines)
                                                {
                                                    string lineTerms = this.GetHashTag(multipleLine, controllerName, property.Name);
                                                    searchFieldText = searchFieldText + lineTerms + "<br/>";
                                                }
                                            }
                                            else
                                            {
                                                searchFieldText = valueText;
                                            }

                                            // The preview is the first 750 characters of the built
                                            // text. The hidden div repeats the label and the full
                                            // text, and the counter suffix keeps ids unique: the
                                            // third popup rendered by this formatter gets id
                                            // completeText2.
                                            property.UIValue = "<span style=\"cursor: pointer;\" onclick=\"showCompleteText(this)\" >"
                                                + searchFieldText.Substring(0, 750).Replace(Environment.NewLine, "<br/>")
                                                + "... (Read more)<div class=\"expandedText\" style=\"display:none;position:absolute;\" onclick=\"showCompleteText(this)\" completeText=\"true\" id=\"completeText"
                                                + this.completeTextDivCount++
                                                + "\"><b style='font-size: 120%;'>"
                                                + property.Mapping.Label.LabelText
                                                + ":</b><hr/>"
                                                + searchFieldText.Replace(Environment.NewLine, "<br/>") + "</span></div>";
                                        }
                                        else
                                        {
                                            // Shorter multi-line text gets the same hashtag
                                            // handling but no preview.
                                            if (property.Mapping.Input.TextBoxMultiLine)
                                            {
                                                // Check for hashtag
                                                string searchFieldText = "";
                                                if (property.SearchField)
                                                {
                                                    string[] multipleLines = valueText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                                    foreach (string multipleLine in multipleLines)
                                                    {
                                                        string lineTerms = this.GetHashTag(multipleLine, controllerName, property.Name);
                                                        searchFieldText = searchFieldText + lineTerms + "<br/>";
                                                    }
                                                }
                                                else
                                                {
                                                    searchFieldText = valueText;
                                                }

                                                // Both Environment.NewLine and a bare \n become
                                                // <br/>, so text with either line ending breaks the
                                                // same way.
                                                property.UIValue = searchFieldText.Replace(Environment.NewLine, "<br/>").Replace("\n", "<br/>");
                                            }
                                            else
                                            {
                                                property.UIValue = valueText.Replace(Environment.NewLine, "<br/>").Replace("\n", "<br/>");
                                            }
                                        }
                                    }
                                }
                            }
                            // This check runs after the branches above and replaces any UIValue
                            // they built, including a mailto link or a preview. A HyperlinkType of
                            // Email or Hyperlink forces a link even when the value has no URL
                            // prefix.
                            if (property.ValueToString.ToLower().StartsWith("http://") ||
                                property.ValueToString.ToLower().StartsWith("https://") ||
                                property.ValueToString.ToLower().StartsWith("ftp://") ||
                                property.Mapping.Base.LabelControl.HyperlinkType == "Email" ||
                                 property.Mapping.Base.LabelControl.HyperlinkType == "Hyperlink")
                            {
                                string displayTxt = valueText;
                                string linkTxt = valueText;

                                // Google document, spreadsheet, presentation and Drive URLs, and
                                // SharePoint URLs, get a translated label instead of the URL as
                                // link text; when several checks match, the later one wins.
                                if (displayTxt.Contains("docs.google.com") && displayTxt.Contains("/document/"))
                                    displayTxt = GetTranslation("Open Google Doc");

                                if (displayTxt.Contains("docs.google.com") && displayTxt.Contains("/spreadsheets/"))
                                    displayTxt = GetTranslation("Open Google Spreadsheet");

                                if (displayTxt.Contains("docs.google.com") && displayTxt.Contains("/presentation/"))
                                    displayTxt = GetTranslation("Open Google Presentation");

                                if (displayTxt.Contains("drive.google.com"))
                                    displayTxt = GetTranslation("Open Google Drive");

                                if (displayTxt.Contains(".sharepoint.com/"))
                                    displayTxt = GetTranslation("Open Sharepoint");

                                if (property.Mapping.Base.LabelControl.HyperlinkType == "Hyperlink" && !linkTxt.StartsWith("http"))
                                    linkTxt = "http://" + linkTxt;

                                if (property.Mapping.Base.LabelControl.HyperlinkType == "Email" && !linkTxt.StartsWith("mailto:"))
                                    linkTxt = "mailto:" + linkTxt;

                                if (property.Mapping.Label.ControlStyleAttribute.Length > 0 && property.ControlStyleApplicable) property.UIValue = "<a href='" + linkTxt + "' target='_blank' style='" + property.Mapping.Label.ControlStyleAttribute + "'>" + displayTxt + "</a>";
                                else
                                    property.UIValue = "<a href='" + linkTxt + "' target='_blank'>" + displayTxt + "</a>";
                            }

                            if (property.ValueToString.ToLower().StartsWith("www."))
                            {
                                property.UIValue = "<a href='http://" + valueText + "' target='_blank'>" + valueText + "</a>";
                            }
                        }
                        break;

                    case "guid":
                        break;
                    case "int":
                        // Int values are re-rendered only when they have a value and a
                        // ValueFormat; the formatted result is not HTML-encoded.
                        if (property.Value != null)
                        {
                            if (property.Mapping.Base.ValueFormat.Length > 0)
                            {
                                property.UIValue = (String.Format("{0:" + property.Mapping.Base.ValueFormat + "}", int.Parse(property.ValueToString)));

                            }
                        }
                        break;
                    case "float":

                        // Null floats keep the base rendering. This path ignores IsCurrency and
                        // the solution float format that FormatValue uses. The default pattern
                        // groups thousands with two decimals, so 1234.5 gives 1,234.50 in a
                        // culture with comma groups and point decimals.
                        if (property.Value != null)
                        {
                            if (property.ValueToString.Length < 1)
                            {
                                property.Value = 0;
                            }


                            if (property.Mapping.Base.ValueFormat.Length > 0)
                            {
                                property.UIValue = (String.Format("{0:" + property.Mapping.Base.ValueFormat + "}", float.Parse(property.ValueToString)));

                            }
                            else
                            {
                                property.UIValue = (String.Format("{0:0,0.00}", float.Parse(property.ValueToString)));
                            }
                        }
                        break;
                    case "datetime":
                        try
                        {
                            // Date types reuse FormatValue, so the same format precedence applies,
                            // while DBNull values keep the base rendering. Exceptions are recorded
                            // in errors instead of propagating.
                            if (property.Value != null)
                            {
                                if (property.Value != DBNull.Value)
                                {
                                    property.UIValue = this.FormatValue(property);
                                    // A GoogleCalendar hyperlink type wraps the formatted text in
                                    // a link to the calendar week of that date.
                                    if (property.Base.Mapping.LabelControl.HyperlinkType == "GoogleCalendar")
                                        property.UIValue = FormatDateToGoogleCalendarLink((DateTime)property.Value, property.UIValue);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            this.errors.Add(new Silver.Core.Error(exception.Message)); ;
                        }
                        break;
                    case "date":
                        try
                        {
                            if (property.Value != null)
                            {
                                if (property.Value != DBNull.Value)
                                {
                                    property.UIValue = this.FormatValue(property);
                                    if (property.Base.Mapping.LabelControl.HyperlinkType == "GoogleCalendar")
                                        property.UIValue = FormatDateToGoogleCalendarLink((DateTime)property.Value, property.UIValue);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            this.errors.Add(new Silver.Core.Error(exception.Message));
                        }
                        break;
                    // Time values are formatted like dates but get no calendar link.
                    case "time":
                        try
                        {
                            if (property.Value != null)
                            {
                                if (property.Value != DBNull.Value)
                                {
                                    property.UIValue = this.FormatValue(property);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            this.errors.Add(new Silver.Core.Error(exception.Message));
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public string SilverSolutionFloatFormat
        {
            get { return silverSolutionFloatFormat; }
            set { silverSolutionFloatFormat = value; }
        }

        public string SilverSolutionDateFormat
        {
            get { return silverSolutionDateFormat; }
            set { silverSolutionDateFormat = value; }
        }

        public string SilverSolutionDateTimeFormat
        {
            get { return silverSolutionDateTimeFormat; }
            set { silverSolutionDateTimeFormat = value; }
        }

        public string SilverSolutionTimeFormat
        {
            get { return silverSolutionTimeFormat; }
            set { silverSolutionTimeFormat = value; }
        }


        public string ControllerName
        {
            get { return controllerName; }
            set { controllerName = value; }
        }


        public string ControllerID
        {
            get { return controllerID; }
            set { controllerID = value; }
        }

        public Silver.Core.Interfaces.ITranslation Translation
        {
            get { return translation; }
            set { translation = value; }
        }

        /// <summary>
        /// True only when both controller values are set and the URL contains both
        /// Controller=&lt;name&gt; and ID=&lt;id&gt;. With name Orders and ID 42, a URL carrying
        /// Controller=Orders&amp;ID=42 is suppressed; with either value empty, nothing is
        /// suppressed.
        /// </summary>
        private bool SuppressUrl(string url)
        {
            if ((this.controllerName.Length > 0) && (this.controllerID.Length > 0))
            {
                return url.Contains("Controller=" + this.controllerName) && url.Contains("ID=" + this.controllerID);
            }
            else return false;
        }

        /// <summary>
        /// The date part is the year followed by a two-digit month and day, so month 3 and day 5
        /// give the year digits then 0305; the already formatted text becomes the anchor's content.
        /// </summary>
        private string FormatDateToGoogleCalendarLink(DateTime calendarDate, string innerText)
        {
            var urldate = calendarDate.Year.ToString() + calendarDate.Month.ToString("D2") + calendarDate.Day.ToString("D2");

            return "<a href='https://www.google.com/calendar/render?tab=q&date=" + urldate + "&mode=week' target='_blank'>" + innerText + "</a>";
        }

        private string GetHashTag(string urlText, string businessController, string propertyName)
        {
            var regex = new Regex("(?<!&)(#)((?:[A-Za-z0-9-_]*))",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
            string a_tags = regex.Replace(urlText, "<a href='SilverSolutionPage.aspx?Controller=" + businessController + "&" + propertyName + @"=$1$2&ClearDefaults=1&Collapse=1' style='display: inline; font-style: italic;'>$1$2</a>");
            string clean = a_tags.Replace("=#", "=%23");
            clean = System.Text.RegularExpressions.Regex.Replace(clean, @"\r\n?|\n", "");
            clean = clean.Replace(Environment.NewLine, "");
            return clean;
        }
        /// <summary>
        /// Returns the translated term when a translation is set, and otherwise the English term
        /// unchanged.
        /// </summary>
        private string GetTranslation(string englishTerm)
        {
            if (translation != null)
                return translation.GetTranslation(englishTerm, false, false);
            else
                return englishTerm;
        }

    }
}
