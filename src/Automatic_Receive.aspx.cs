/*
 * Handles a posted XML message notification. It reads the whole request body and walks it with a
 * forward-only XmlReader to collect the destination number, sender number, message text and the
 * message's binary attribute. It then removes country-code prefixes from both numbers and, when
 * the binary attribute starts with "t", turns the message from hex code units back into text
 * through DecodeUCS2. The sender number and message are shown in page text boxes, and any
 * exception ends processing with its message written to lblError.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Xml;

namespace Automtatic_Receive
{
    public class InboxReceiver : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Label Label1;
        protected Label Label2;
        protected TextBox txtsendernumber;
        protected Label Label3;
        protected TextBox txtMessage;
        protected Label lblError;

        /// <summary>
        /// Runs as four guarded stages in a fixed order: parse, normalize the destination,
        /// normalize the sender, then decode and display. Each stage depends on the strings the one
        /// before it filled in.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {          
            String strXml = "";
            String strState = String.Empty;
            String strDestAddr = "";
            String strOrigAddr = "";
            String strMessage = "";
            String strBinary = "";
            try
            {
                StreamReader sr = new System.IO.StreamReader(Request.InputStream);
                // The whole body is read into memory first, so the parser works on a string and
                // not on the request stream.
                strXml = sr.ReadToEnd();

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                settings.ProhibitDtd = false;
                settings.MaxCharactersFromEntities = 10000000;
                XmlReader reader = XmlReader.Create(new StringReader(strXml), settings);
                try
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // strState keeps the name of the most recently opened element.
                                // Text and CDATA nodes that follow are matched against it, so text
                                // inside a nested child element is credited to the nearest
                                // enclosing element the code tracks.
                                strState = reader.Name;
                                if (strState == "destAddrNbr")
                                {
                                    // XmlReader.Value is empty for element nodes, so these
                                    // assignments reset the field. The real value arrives with the
                                    // following Text or CDATA node.
                                    strDestAddr = reader.Value;
                                }
                                if (strState == "origAddr")
                                {
                                    strOrigAddr = reader.Value;
                                }
                                if (strState == "message")
                                {
                                    strMessage = reader.Value;
                                    // Attributes are only readable while the reader sits on the
                                    // element itself, which is why the binary flag is taken here
                                    // and not in the Text case.
                                    strBinary = reader.GetAttribute("binary") ?? "";
                                }
                                break;

                            case XmlNodeType.Text:
                                if (strState == "destAddrNbr")
                                {
                                    strDestAddr = reader.Value;
                                }
                                else if (strState == "origAddr")
                                {
                                    strOrigAddr = reader.Value;
                                }
                                else if (strState == "message")
                                {
                                    strMessage = reader.Value;
                                }
                                break;

                            // CDATA content is kept only for origAddr and message. A destination
                            // number wrapped in CDATA leaves strDestAddr empty.
                            case XmlNodeType.CDATA:
                                if (strState == "origAddr")
                                {
                                    strOrigAddr = reader.Value;
                                }
                                if (strState == "message")
                                {
                                    strMessage = reader.Value;
                                }
                                break;
                        }
                    }
                }
                catch (Exception em)
                {
                    lblError.Text = em.Message;
                    return;
                }
                try
                {
                    // A blank destination stops processing. The prefixes are tested in sequence,
                    // and each test sees the result of the previous one. For example,
                    // "989121234567" loses "98" and becomes "9121234567".
                    if (strDestAddr.Trim() != string.Empty)
                    {
                        if (strDestAddr.StartsWith("98", StringComparison.Ordinal))
                        {
                            strDestAddr = strDestAddr.Remove(0, 2);
                        }
                        if (strDestAddr.StartsWith("+98", StringComparison.Ordinal))
                        {
                            strDestAddr = strDestAddr.Remove(0, 3);
                        }
                        if (strDestAddr.StartsWith("098", StringComparison.Ordinal))
                        {
                            strDestAddr = strDestAddr.Remove(0, 3);
                        }
                        if (strDestAddr.StartsWith("0098", StringComparison.Ordinal))
                        {
                            strDestAddr = strDestAddr.Remove(0, 4);
                        }
                    }
                    else
                    {
                        lblError.Text = "فيلد شماره گيرنده خالي است";
                        return;
                    }
                }
                catch (Exception ex)
                {
                    lblError.Text = ex.Message;
                    return;
                }
                try
                {
                    if (strOrigAddr.Trim() != string.Empty)
                    {
                        // Sender numbers get a leading "0" in place of the country code. For
                        // example, "+989121234567" becomes "09121234567". A result that starts
                        // with "0" no longer matches "98", so a single number is rewritten only
                        // once here.
                        if (strOrigAddr.StartsWith("98", StringComparison.Ordinal))
                        {
                            strOrigAddr = "0" + strOrigAddr.Remove(0, 2);
                        }
                        if (strOrigAddr.StartsWith("+98", StringComparison.Ordinal))
                        {
                            strOrigAddr = "0" + strOrigAddr.Remove(0, 3);
                        }
                        if (strOrigAddr.StartsWith("098", StringComparison.Ordinal))
                        {
                            strOrigAddr = "0" + strOrigAddr.Remove(0, 3);
                        }
                        if (strOrigAddr.StartsWith("0098", StringComparison.Ordinal))
                        {
                            strOrigAddr = "0" + strOrigAddr.Remove(0, 4);
                        }
                    }
                    else
                    {
                        // Unlike an empty destination, an empty sender only sets the error text,
                        // and processing continues to the message stage.
                        lblError.Text = "فيلد شماره فرستنده خالي است";
                    }
                }
                catch (Exception ex)
                {
                    lblError.Text = ex.Message;
                    return;
                }
                try
                {
                    if (strBinary != "")
                    {
                        // Only the first character of the attribute is checked. Values starting
                        // with anything other than "f" or "t" leave blnLang unchanged.
                        String strbinaryValue = strBinary.Substring(0, 1);
                        if (strbinaryValue == "f")
                        {
                            blnLang = false;
                        }
                        else if (strbinaryValue == "t")
                        {
                            blnLang = true;
                        }
                    }
                    if (blnLang == true)
                    {
                        strMessage = DecodeUCS2(strMessage);
                    }
                    txtsendernumber.Text = strOrigAddr;

                    // The message is displayed only if it differs from a fixed set of placeholder
                    // values and is not whitespace. Otherwise the method returns with the message
                    // box untouched.
                    if (strMessage != "" && strMessage != " " & strMessage != "null" && strMessage.Trim() != string.Empty && strMessage != "(empty)" && strMessage != "⡥浰瑹)")
                    {
                        txtMessage.Text = strMessage;
                    }
                    else
                        return;

                }
                catch (Exception ex)
                {
                    lblError.Text = ex.Message;
                    return;
                }




            }

            catch (Exception ex)
            {
                lblError.Text = ex.Message;
            }
        }
        /// <summary>
        /// Defaults to false, so without a binary attribute the message text is used as received.
        /// </summary>
        private bool blnLang = false;

        /// <summary>
        /// Treats the input as consecutive groups of four hex digits, each group giving one UTF-16
        /// code unit. For example, "00410042" yields "AB". If the length is not a multiple of four,
        /// Substring throws on the last group, and Page_Load reports that exception.
        /// </summary>
        public string DecodeUCS2(string Content)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < Content.Length; i = i + 4)
            {
                string strHex = Content.Substring(i, 4);
                b.Append(Convert.ToChar(Convert.ToUInt32(strHex, 16)));

            }
            return b.ToString();
        }
    }
}
