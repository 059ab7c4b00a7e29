/*
 * Checks how start-up recovers from a login profile naming a missing database, and how the
 * connection string is built when the profile holds no password.
 */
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
            // Points the profile at a misspelt name so that Program.Start can't open the database.
            Database.Login("vt_lgoin");
            string box = null;
            bool emptyServerListed = true, listed = false, handled = false;
            object storedAfterEmptyServer = null;
            // A Windows Forms timer ticks on the UI thread while Program.Start's modal box and
            // dialog run their message loops, so the handler can act on them.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                FormDBLogin dialog = Application.OpenForms.OfType<FormDBLogin>().FirstOrDefault(f => f.Visible);
                // The framework's message box form is found by its type name. Its private
                // msgbox_text field is read by reflection, and only the first text is kept.
                Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (message != null)
                {
                    box = box ?? (string)message.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
                    message.Close();
                }
                else if (dialog != null && handled)
                    dialog.Close();
                else if (dialog != null)
                {
                    // handled makes a later appearance of the dialog close rather than be filled
                    // in again.
                    handled = true;
                    dialog.textPWD.Text = "postgres";
                    // With the server blank, the database list stays empty, and OK leaves the
                    // profile's vt_lgoin in place.
                    dialog.textServer.Text = "";
                    dialog.comboDB_DropDown(null, null);
                    emptyServerListed = dialog.comboDB.Items.Count > 0;
                    dialog.buttonOK.PerformClick();
                    storedAfterEmptyServer = Global.GetProfileValue("数据库登录", "数据库", "");

                    dialog.textServer.Text = "127.0.0.1";
                    dialog.comboDB_DropDown(null, null);
                    listed = dialog.comboDB.Items.Contains("vt_login");
                    if (listed)
                    {
                        dialog.comboDB.SelectedItem = "vt_login";
                        dialog.buttonOK.PerformClick();
                    }
                    // Closing a dialog that wasn't accepted keeps Program.Start from waiting on
                    // it.
                    if (dialog.DialogResult != DialogResult.OK)
                        dialog.Close();
                }
            };
            timer.Start();

            FormMain form;
            try
            {
                form = Program.Start();
            }
            finally
            {
                // Disposed in finally so that no further tick acts on later forms.
                timer.Dispose();
            }
            Assert.True(listed);
            Assert.Contains("vt_lgoin", box);
            Assert.False(emptyServerListed);
            Assert.Equal("vt_lgoin", storedAfterEmptyServer);
            Assert.NotNull(form);
            Assert.Equal("vt_login", Global.m_strDataBase);
            Assert.Equal("01", Global.m_strZT);
        }

        [Fact]
        public void AProfileWithoutAPasswordKeepsTheSessionsPassword()
        {
            Database.Login("vt_login");
            Global.SetProfileValue("数据库登录", "用户名", "sa");
            // Removes the password value from HKEY_CURRENT_USER\syvenex\数据库登录, the key behind the
            // profile. The new user name sa is read, while the password postgres from the earlier
            // Login stays.
            Microsoft.Win32.Registry.CurrentUser.OpenSubKey("syvenex\\数据库登录", true).DeleteValue("口令");
            Global.GetConnStringFromReg();
            Assert.EndsWith(";User ID=sa;Password=postgres", Global.strConnString);
        }
    }
}
