/*
 * Dialog for choosing fax recipients and sending the pages listed in the shared tools as one fax
 * job. Clients from the shared data store are wrapped for display. Recipients come from a typed
 * number, from picked clients, or from a client group expanded through the group-to-client
 * mappings. Sending gathers the recipients, reads each TIFF file whole into memory and submits
 * them with the session handle. The dialog closes with a true result only when the service reports
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.IO;
using GarreLor.DravitixApi;

namespace GarreLor
{
    /// <summary>
    /// Interaction logic for SendWindow.xaml
    /// </summary>
    public partial class SendWindow : Window
    {
        public GlobalTools tools;

        /// <summary>
        /// The property and the public field hold the same collection, so changes made through
        /// either are seen by both.
        /// </summary>
        public ObservableCollection<ContainerClients> ClientData
        {
            get { return _ClientData; }
        }
        public ObservableCollection<ContainerRecipients> RecipientData
        {
            get { return _RecipientData; }
        }

        public ObservableCollection<ContainerClients> _ClientData = new ObservableCollection<ContainerClients>();
        public ObservableCollection<ContainerRecipients> _RecipientData = new ObservableCollection<ContainerRecipients>();

        public SendWindow(ref GlobalTools paramTools)
        {
            InitializeComponent();

            this.tools = paramTools;

            _ClientData.Clear();
            RecipientData.Clear();

            if(tools.data.clients != null)
            { 
                // Wraps the clients as they stand when the window opens.
                foreach (ClientDetails cd in tools.data.clients.ToList())
                {
                    ContainerClients cc = new ContainerClients();
                    cc.Client = cd;
                    _ClientData.Add(cc);
                }

                cbbGroups.ItemsSource = tools.data.ClientGroups;
                cbbGroups.DisplayMemberPath = "Name";
                // Groups show their Name and yield their Autocode as SelectedValue, which the
                // add-group handler reads as the group code.
                cbbGroups.SelectedValuePath = "Autocode";
            }
            tbNumber.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddNewNumber(false);
        }

        /// <summary>
        /// When sending is true (called from Send), an invalid number is dropped without a warning.
        /// An empty box adds nothing. Any text of 5 or more characters is added as typed with
        /// client code 0: '1234' is rejected and '12345' accepted.
        /// </summary>
        private void AddNewNumber(bool sending)
        {
            bool valid = true;
            try
            {
                if(!string.IsNullOrEmpty(tbNumber.Text))
                {
                    if(tbNumber.Text.Length < 5) { valid = false; }

                    if(!valid)
                    {
                        if(!sending) MessageBox.Show("Please enter in a valid fax number in national or international format", "Invalid Fax Number", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    ContainerRecipients cr = new ContainerRecipients();
                    cr.ClientCode = 0;
                    cr.ToAddress = tbNumber.Text;
                    RecipientData.Add(cr);
                    // Clearing the box means a later Send finds it empty and does not add the same
                    // number again.
                    tbNumber.Text = null;
                    tbNumber.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selected items are copied first because removing from the collection changes
                // SelectedItems while it is being enumerated.
                List<ContainerRecipients> removeList = new List<ContainerRecipients>();
                foreach (ContainerRecipients cr in (lvRecipients.SelectedItems))
                {
                    removeList.Add(cr);
                }

                foreach (ContainerRecipients cr in removeList)
                {
                    RecipientData.Remove(cr);
                }

                removeList.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cbbGroups.SelectedIndex == -1) return; //no group is selected

                Int64 groupCode = Convert.ToInt64(cbbGroups.SelectedValue);
                if (tools.data.Mappings == null) return;

                // Every mapping for the group adds its client, so a client already in the list is
                // added again. A code with no wrapper is skipped.
                foreach (ClientGroupMapDetails map in tools.data.Mappings)
                {
                    if (map.GroupCode == groupCode)
                    {
                        addClient(map.ClientCode);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "btnAddGroup_Click Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void addClient(Int64 clientCode)
        {
            try
            {
                ContainerClients cc = getClient(clientCode);
                if (cc == null) return;

                ContainerRecipients cr = new ContainerRecipients();
                cr.ClientCode = clientCode;
                // First and last name are trimmed and joined with one space. A null name part
                // throws, and the catch reports it in a message box.
                cr.ClientName = cc.Client.FirstName.Trim() + " " + cc.Client.LastName.Trim();
                cr.ToAddress = cc.Client.Fax;

                RecipientData.Add(cr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "AddClient Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ContainerClients getClient(Int64 clientCode)
        {
            // Returns the first wrapper whose client Autocode matches, or null, which addClient
            // treats as nothing to add.
            return ClientData.FirstOrDefault(obj => obj.Client.Autocode == clientCode);
        }

        private void btnSelectContact_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvClients.SelectedItems == null) return;

                foreach (ContainerClients s in lvClients.SelectedItems)
                {
                    addClient(s.Client.Autocode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "btnSelectContact_Click Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            RecipientData.Clear();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                AddNewNumber(true); //Catch quickly typed numbers

                List<recipientDetails> recipients = new List<recipientDetails>();
                // Returning here still runs the finally block, so the cursor is reset; no message
                // is shown for an empty list.
                if (RecipientData == null) return;
                if (RecipientData.Count == 0) return; //No recipients

                foreach (ContainerRecipients cr in RecipientData)
                {
                    recipientDetails r = new recipientDetails();
                    r.clientCode = cr.ClientCode;
                    r.toAddress = cr.ToAddress;

                    recipients.Add(r);
                }

                #region Load Tiff files
                List<byte[]> faxes = new List<byte[]>();
                if (tools.TiffFiles == null)
                {
                    MessageBox.Show("No fax pages to send", "An Error Has Occurred", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Each file becomes one byte array, and the count sent with the job is the number
                // of files, cast to Int16.
                foreach(string fn in tools.TiffFiles)
                {
                    FileStream fs = File.OpenRead(fn);
                    if(fs == null) throw new Exception("Cannot open " + fn);

                    byte[] fileFax = new byte[fs.Length];
                    // A short read throws, and no partial page is sent.
                    if (fs.Read(fileFax, 0, (int)fs.Length) != fs.Length)
                    {
                        throw new Exception("Read TIF File Length Error");
                    }

                    faxes.Add(fileFax);
                    fs.Close();
                }
                #endregion

                // apiHandle.Value throws when there is no session, and the catch shows that
                // message. Typed numbers go out with client code 0.
                dravitix_webservice_response response = tools.dravitix.SubmitFaxJob(tools.apiHandle.Value, recipients.ToArray(), faxes.ToArray(), (Int16)faxes.Count, DateTime.Now);
                // A ResponseValue of 0 means success, and Parameter1 is shown as the job number.
                // On failure the window stays open with its recipients, so the user can try again.
                if (response.ResponseValue == 0)
                {
                    MessageBox.Show(string.Format("Job #{0} Submitted", response.Parameter1), "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(string.Format("Fax could not be sent. {0}", response.ResponseString), "An Error Occurred", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "btnSend_Click Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every exit path, including the early returns above.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
