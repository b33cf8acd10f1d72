/*
 * Dialog that takes a new user name and password for the address book of one database. OK writes
 * them into every book under the HKCU address-book key whose "database" value equals the given
 * name, ignoring case, with the password encrypted. Cancel closes the dialog and saves nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Act.Outlook.API.Forms
{
    /// <summary>
    /// Asks again for the user and password of an address book. OK saves them into the book whose
    /// database value is the given name, where the database configuration reads them.
    /// </summary>
    public class ActLogin : Form
    {
        /// <summary>
        /// This is the same key under which the example writes its books.
        /// </summary>
        private const string AddressBooksKey = @"Software\ACT\APFWOutlookAddressBooks";

        /// <summary>
        /// Compared with each book's "database" value, ignoring case, so "demo" matches "Demo".
        /// </summary>
        private readonly string _databaseName;
        private readonly TextBox _userTextBox;
        private readonly TextBox _passwordTextBox;

        public ActLogin(string databaseName, string user)
        {
            _databaseName = databaseName;

            Text = "Log in";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 140);

            Controls.Add(new Label { Text = "Database:", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Name = "databaseLabel", Text = databaseName, Location = new Point(100, 15), AutoSize = true });
            Controls.Add(new Label { Text = "User:", Location = new Point(12, 45), AutoSize = true });
            _userTextBox = new TextBox { Name = "userTextBox", Text = user, Location = new Point(100, 42), Width = 205 };
            Controls.Add(_userTextBox);
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 75), AutoSize = true });
            // The password box starts empty, so OK saves only what was typed into it.
            _passwordTextBox = new TextBox { Name = "passwordTextBox", UseSystemPasswordChar = true, Location = new Point(100, 72), Width = 205 };
            Controls.Add(_passwordTextBox);

            var okButton = new Button { Name = "okButton", Text = "OK", Location = new Point(149, 105) };
            okButton.Click += OkButton_Click;
            // Cancel has a DialogResult and closes the dialog directly, while OK has none, so its
            // click handler can save before the dialog closes.
            var cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(230, 105) };
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            // Enter triggers OK and Escape triggers Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Saving runs first, and setting DialogResult afterwards is what closes the modal
            // dialog.
            SaveCredentials();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The password is protected with the same library that Crypto.Decrypt reads it with.
        /// </summary>
        private void SaveCredentials()
        {
            // The parent key is opened read-only; each book is opened writable on its own.
            using (var books = Registry.CurrentUser.OpenSubKey(AddressBooksKey))
            {
                // With no books key nothing is saved, yet the dialog still returns OK.
                if (books == null)
                    return;

                // Every matching book gets the same credentials, not just the first one found.
                foreach (var bookId in books.GetSubKeyNames())
                {
                    using (var book = books.OpenSubKey(bookId, true))
                    {
                        if (!string.Equals(book?.GetValue("database") as string, _databaseName, StringComparison.OrdinalIgnoreCase))
                            continue;

                        Act.Security.Cryptography.DebugHelper.InitDebugSession(out var security);
                        book.SetValue("user", _userTextBox.Text);
                        book.SetValue("password", security.Encrypt(_passwordTextBox.Text));
                    }
                }
            }
        }
    }
}
