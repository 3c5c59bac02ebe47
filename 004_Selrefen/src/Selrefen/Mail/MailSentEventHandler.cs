namespace Selrefen.Mail
{
	public delegate void MailSentEventHandler(object sender, MailSentEventArgs e);
}
