/*
 * Maps each error code to its message template, fills the template's placeholders from the
 * caller's arguments, and shows a text in a message box titled "QWCReader". GetMessage and
 * ShowError share no state: a caller formats a message first and passes the returned text to
 * ShowError, whose answer comes back as a DialogResult. The Buttons and Icons enums hold the
 * Windows Forms values themselves, so a cast turns them back into the types MessageBox expects.
 */
using System;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// Message manager: the text of each error code, and the message box that shows it.
    /// </summary>
    public class MM
    {
        /// <summary>
        /// Codes with a QBWC number repeat that number at the start of their message text; the last
        /// two have no number.
        /// </summary>
        public enum ErrorCodes
        {
            QBWC1003_AUTH_ERROR_APP_SUPPORT_URL,
            QBWC1048_COULD_NOT_VERIFY_APP_WEB_SERVER_CERTIFICATE,
            QBWC1068_NONROUTABLE_APP_IP_ADDRESS,
            QBWC1069_NONROUTABLE_SUPPORT_URL_IP_ADDRESS,
            QBWC1072_KEYURL_CERT_URL_ARE_DIFFERENT,
            QBWC1073_APP_URL_AND_SUPPORT_URL_ARE_DIFFERENT,
            QBWC1087_HOST_NOT_REACHABLE,
            CANNOT_CHECK_IF_URL_AND_SUPPORT_URL_ARE_DIFFERENT,
            CANNOT_CHECK_IF_KEYURL_CERT_URL_ARE_DIFFERENT
        }

        /// <summary>
        /// Each member's value is the MessageBoxButtons value it stands for, which the cast in
        /// ShowError relies on; Icons follows the same rule.
        /// </summary>
        public enum Buttons
        {
            BTN_YESNO = MessageBoxButtons.YesNo
        }

        public enum Icons
        {
            ICO_QUESTION = MessageBoxIcon.Question
        }

        /// <summary>
        /// Gets the message of an error code.
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="args">{0} the application name; {1} the support URL for QBWC1003</param>
        /// <returns>The formatted message</returns>
        public static string GetMessage(ErrorCodes code, params object[] args)
        {
            // A value outside the listed members matches no case and leaves the text empty, so
            // formatting returns an empty string.
            string text = "";
            switch (code)
            {
                case ErrorCodes.QBWC1003_AUTH_ERROR_APP_SUPPORT_URL:
                    // The only template that uses {1}: the caller must pass the application name
                    // and then the support URL.
                    text = "QBWC1003: The support URL {1} of the application {0} could not be reached. Do you want to go on?";
                    break;
                case ErrorCodes.QBWC1048_COULD_NOT_VERIFY_APP_WEB_SERVER_CERTIFICATE:
                    text = "QBWC1048: Could not verify the certificate of the application's web server.";
                    break;
                case ErrorCodes.QBWC1068_NONROUTABLE_APP_IP_ADDRESS:
                    text = "QBWC1068: The application {0}'s Service URL has an IP address that is not a non-routable (private) one.";
                    break;
                case ErrorCodes.QBWC1069_NONROUTABLE_SUPPORT_URL_IP_ADDRESS:
                    text = "QBWC1069: The application {0}'s Support URL has an IP address that is not a non-routable (private) one.";
                    break;
                case ErrorCodes.QBWC1072_KEYURL_CERT_URL_ARE_DIFFERENT:
                    text = "QBWC1072: The application {0}'s Service URL and Certificate URL are on different hosts.";
                    break;
                case ErrorCodes.QBWC1073_APP_URL_AND_SUPPORT_URL_ARE_DIFFERENT:
                    text = "QBWC1073: The application {0}'s Service URL and Support URL are on different hosts.";
                    break;
                case ErrorCodes.QBWC1087_HOST_NOT_REACHABLE:
                    text = "QBWC1087: The host could not be reached.";
                    break;
                case ErrorCodes.CANNOT_CHECK_IF_URL_AND_SUPPORT_URL_ARE_DIFFERENT:
                    text = "Cannot check that the application {0}'s Service URL and Support URL are on the same host.";
                    break;
                case ErrorCodes.CANNOT_CHECK_IF_KEYURL_CERT_URL_ARE_DIFFERENT:
                    text = "Cannot check that the application {0}'s Service URL and Certificate URL are on the same host.";
                    break;
            }
            // Placeholders are filled by argument position; a template index with no matching
            // argument makes String.Format throw a FormatException, while extra arguments are
            // ignored.
            return String.Format(text, args);
        }

        /// <summary>
        /// Shows a message box.
        /// </summary>
        /// <returns>The button that was clicked</returns>
        public static DialogResult ShowError(string text, Buttons buttons, Icons icon)
        {
            // Returns the clicked button, Yes or No for the one Buttons member.
            return MessageBox.Show(text, "QWCReader", (MessageBoxButtons)buttons, (MessageBoxIcon)icon);
        }
    }
}
