/*
 * Confirmation dialog that lists every fax destination before sending and records the answer in
 * IsConfirmed, which the caller reads after either button hides the form. Initialize clears the
 * list, then adds favorites as number, tab and name, a blank spacer row, each address book as a
 * heading with its numbers indented four spaces and a spacer after it, and finally any manual
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Trace.Common.Clients.Fax;

namespace LandaRen.Client.PixCert
{
    public partial class frmFaxConfirm : Form
    {
        public frmFaxConfirm()
        {
            InitializeComponent();
        }

        public bool IsConfirmed { get; private set; }

        public void Initialize(List<FaxFavorite> faxFavorites, List<FaxAddressBook> addressBooks, string faxManual)
        {
            lstFaxList.Items.Clear();

            foreach (FaxFavorite favorite in faxFavorites)
            {
                lstFaxList.Items.Add(favorite.PhoneNumber + "\t(" + favorite.DestinationName + ")");
            }

            // The spacer is added even when there are no favorites.
            lstFaxList.Items.Add("  ");

            foreach (FaxAddressBook addressBook in addressBooks)
            {
                lstFaxList.Items.Add(addressBook.FaxDestination);
                foreach (string faxNumber in addressBook.FaxNumbers)
                {
                    lstFaxList.Items.Add("    " + faxNumber);
                }
                lstFaxList.Items.Add("  ");
            }

            if (string.IsNullOrWhiteSpace(faxManual))
                return;

            // Pieces are not trimmed; for example "111;222" gives two rows, each tagged as a
            // manual entry.
            string[] manualNumbers = faxManual.Split(';');
            foreach (string manualNumber in manualNumbers)
            {
                lstFaxList.Items.Add(manualNumber + "\t((manual entry))");
            }
        }

        private void cmdYes_Click(object sender, EventArgs e)
        {
            IsConfirmed = true;
            Hide();
        }

        private void cmdNo_Click(object sender, EventArgs e)
        {
            IsConfirmed = false;
            Hide();
        }
    }
}
