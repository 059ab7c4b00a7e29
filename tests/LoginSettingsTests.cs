using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class LoginSettingsTests
    {
        [Fact]
        public void StartWithAMisspeltDatabaseShowsTheBoxThenTheSettingsDialog()
        {
            Database.Started("vt_login");
            Database.Login("vt_lgoin");
            string box = null;
            bool emptyServerListed = true;
            object storedAfterEmptyServer = null;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                Form open = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (open is FormDBLogin)
                {
                    timer.Stop();
                    FormDBLogin dialog = (FormDBLogin)open;
                    dialog.textPWD.Text = "postgres";
                    dialog.textServer.Text = "";
                    dialog.comboDB_DropDown(null, null);
                    emptyServerListed = dialog.comboDB.Items.Count > 0;
                    dialog.buttonOK.PerformClick();
                    storedAfterEmptyServer = Global.GetProfileValue("数据库登录", "数据库", "");

                    dialog.textServer.Text = "127.0.0.1";
                    dialog.comboDB_DropDown(null, null);
                    dialog.comboDB.SelectedItem = "vt_login";
                    dialog.buttonOK.PerformClick();
                    if (dialog.DialogResult != DialogResult.OK)
                        dialog.Close();
                }
                else if (open != null && box == null)
                {
                    // the message box: its text is one of its string fields
                    box = open.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                        .Select(f => f.GetValue(open) as string).FirstOrDefault(s => s != null && s.Contains("不能连接数据库"));
                    open.Close();
                }
            };
            timer.Start();

            FormMain form = Program.Start();
            timer.Dispose();
            Assert.Contains("vt_lgoin", box);
            Assert.False(emptyServerListed);
            Assert.Equal("vt_lgoin", storedAfterEmptyServer);
            Assert.NotNull(form);
            Assert.Equal("vt_login", Global.m_strDataBase);
            Assert.Equal("01", Global.m_strZT);
        }
    }
}
