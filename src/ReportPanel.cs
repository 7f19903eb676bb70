/*
 * Report panel that emails a player's problem description over SMTP. Initialize wires the send
 * button. Each click opens a status panel and stops with the failure text when the device reports
 * no network. Otherwise it builds a message and sends it with SSL, then shows the success text and
 * closes the panel. Status strings are looked up by key through the localization manager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

[System.Serializable]
public class ReportPanel : PanelControl {
    public Button btnSend;
    public InputField inputField;
    public InputField emailInputField;
    public Text sendResultText;
    public GameObject sendResultPanel;
    

	/// <summary>
	/// The base initialization runs first, and the send button does nothing until this has run.
	/// </summary>
	public override void Initialize() {
		base.Initialize();
        btnSend.onClick.AddListener(OnSendClick);
	}

    private void OnSendClick()
    {
        sendResultPanel.SetActive(true);
        sendResultText.text = gm.localizationManager.GetLocalizedValue("rpr_sending");

        // Only NotReachable stops early. Reachability does not show whether the mail server itself
        // answers, so the send below can still fail.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            sendResultText.text = gm.localizationManager.GetLocalizedValue("rpr_fail");
            return;
        }
        MailMessage mail = new MailMessage();
        mail.From = new MailAddress("report@studio.example");
        mail.To.Add("captain@studio.example");
        mail.Subject = "101 - Error Report";
        // The body joins the typed report, the current rule set serialized by JsonUtility and the
        // text of the email field, with a blank line between each. Empty fields leave only the
        // separators.
        mail.Body = inputField.text + "\n\n" + JsonUtility.ToJson(GameManager.instance.ruleControl.GetRuleSet()) + "\n\n" + emailInputField.text;

        // The host comes from Const.SMTP_ADDRESS, and the client uses its default port.
        SmtpClient smtpServer = new SmtpClient(Const.SMTP_ADDRESS);
        smtpServer.Credentials = new NetworkCredential("report@studio.example", "SMTP_PASSWORD");
        smtpServer.EnableSsl = true;
        // This send is synchronous, so the success text and closing happen only after it returns;
        // a send the mail server refuses or that fails shows the failure text.
        try {
            smtpServer.Send(mail);
        } catch (SmtpException) {
            sendResultText.text = gm.localizationManager.GetLocalizedValue("rpr_fail");
            return;
        }
        sendResultText.text = gm.localizationManager.GetLocalizedValue("rpr_success");
        Close();
    }
}
