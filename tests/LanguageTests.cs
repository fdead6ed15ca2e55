/*
 * Checks that choosing Traditional Chinese sets the language number to 2 and translates the main
 * menu and a newly built Page Selection dialog, then switches back to English.
 */
using System.Windows.Forms;
using TalveLio;
using Xunit;

public class LanguageTests
{
	[Fact]
	public void TraditionalChineseReachesTheMenusAndPageSelection()
	{
		App.Run(() =>
		{
			App.Click(App.Main, "menuChineseTrad");
			try
			{
				Assert.Equal(2, App.Main.GetLanguage());
				Assert.Equal("選項(&O)", ((MenuItem)App.Field(App.Main, "menuOptions")).Text);
				DeletePage dlg = new DeletePage();
				Assert.Equal("頁面選擇", dlg.Text);
				Assert.Equal("刪除頁面範圍:", ((RadioButton)App.Field(dlg, "radioButtonDelete")).Text);
				dlg.Dispose();
			}
			finally
			{
				// English is restored even when an assertion fails, because every test shares the
				// one main window.
				App.Click(App.Main, "menuEnglish");
			}
			Assert.Equal("&Options", ((MenuItem)App.Field(App.Main, "menuOptions")).Text);
		});
	}
}
