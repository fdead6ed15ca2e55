// Stand-in for the mail program that Simple MAPI opens: it names the attachment on standard output.
namespace SendFileTo
{
	public class MAPI
	{
		public static void SendMail(string strAttachFileName, string strSubject)
		{
			System.Console.WriteLine("MAPI: new mail with attachment " + strAttachFileName);
		}
	}
}
