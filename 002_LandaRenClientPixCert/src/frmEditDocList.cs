/*
 * Dialog for reordering and deleting the documents of a transaction without touching the caller's
 * list. Initialize copies each document into DocumentList and puts its display name at the same
 * index in lstDocList; every move and delete changes both lists at that index so they stay
 * aligned. Deleted copies go to DeletionList. The caller reads IsCanceled and, if false, takes
 * DocumentList and DeletionList.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Trace.Common.Clients;

namespace LandaRen.Client.PixCert
{
    public partial class frmEditDocList : Form
    {
        public frmEditDocList()
        {
            InitializeComponent();
        }

        public bool IsCanceled { get; private set; }
        public List<TransactionDocument> DocumentList { get; private set; }
        public List<TransactionDocument> DeletionList { get; private set; }

        public void Initialize(List<TransactionDocument> documentList, int trackingNumber)
        {
            // DeletionList is rebuilt on each call, so deletions from an earlier session are
            // dropped.
            DeletionList = new List<TransactionDocument>();

            if (trackingNumber > 0)
            {
                Text = string.Format("PixCert - Edit Document List for {0}", trackingNumber);
            }
            else
            {
                Text = "PixCert - Edit Document List";
            }

            DocumentList = new List<TransactionDocument>();
            foreach (TransactionDocument doc in documentList)
            {
                // Each document is copied field by field, so moves and deletes only change these
                // copies; DocumentOrdinalPosition is copied as is and is not renumbered when items
                // move.
                TransactionDocument copy = new TransactionDocument()
                {
                    AltLength = doc.AltLength,
                    DocumentID = doc.DocumentID,
                    DocumentLabel = doc.DocumentLabel,
                    DocumentOrdinalPosition = doc.DocumentOrdinalPosition,
                    DocumentSource = doc.DocumentSource,
                    CaptureType = doc.CaptureType,
                    FileName = doc.FileName,
                    Length = doc.Length,
                    MimeType = doc.MimeType
                };
                DocumentList.Add(copy);

                // Falls back to DocumentSource when the label is null or blank.
                lstDocList.Items.Add(string.IsNullOrWhiteSpace(doc.DocumentLabel) ? doc.DocumentSource : doc.DocumentLabel);
            }
        }

        private void MoveUp()
        {
            // Covers both no selection (-1) and the first row, which cannot move up.
            if (lstDocList.SelectedIndex < 1)
                return;

            if (lstDocList.Items.Count < 2)
                return;

            int fromIndex = lstDocList.SelectedIndex;
            int toIndex = fromIndex - 1;

            // Example: with rows A, B, C and C selected, fromIndex 2 and toIndex 1 give A, C, B,
            // and C stays selected so repeated clicks keep moving it.
            string item = (string)lstDocList.Items[fromIndex];
            lstDocList.Items[fromIndex] = lstDocList.Items[toIndex];
            lstDocList.Items[toIndex] = item;
            lstDocList.SelectedIndex = toIndex;

            // Repeats the same swap in DocumentList so the two lists keep the same order.
            MoveDocumentInList(fromIndex, toIndex);
        }
        private void MoveDown()
        {
            if (lstDocList.SelectedIndex < 0 || lstDocList.SelectedIndex == lstDocList.Items.Count - 1)
                return;

            if (lstDocList.Items.Count < 2)
                return;

            int fromIndex = lstDocList.SelectedIndex;
            int toIndex = fromIndex + 1;

            string item = (string)lstDocList.Items[fromIndex];
            lstDocList.Items[fromIndex] = lstDocList.Items[toIndex];
            lstDocList.Items[toIndex] = item;
            lstDocList.SelectedIndex = toIndex;

            MoveDocumentInList(fromIndex, toIndex);
        }

        private void Delete()
        {
            if (lstDocList.SelectedIndex == -1 || DocumentList.Count == 0)
                return;

            // The last remaining document can never be deleted; the user only gets a message.
            if (DocumentList.Count == 1)
            {
                MessageBox.Show("At least one document is required for a transaction. This document cannot be deleted.", "PixCert");
            }
            else
            {
                int itemSelected = lstDocList.SelectedIndex;
                int newItemSelected = itemSelected;
                // Deleting the last row moves the selection up one; otherwise the same index now
                // holds the next item. Example: with three rows, deleting index 2 selects 1.
                if (itemSelected == lstDocList.Items.Count - 1)
                {
                    newItemSelected = itemSelected - 1;
                }

                // The document is read into DeletionList before RemoveAt shifts the indexes.
                DeletionList.Add(DocumentList[itemSelected]);
                DocumentList.RemoveAt(itemSelected);

                lstDocList.Items.RemoveAt(itemSelected);
                lstDocList.SelectedIndex = newItemSelected;
            }
        }

        private void MoveDocumentInList(int moveFrom, int moveTo)
        {
            if (moveFrom == moveTo)
                return;

            TransactionDocument d1 = DocumentList[moveFrom];
            TransactionDocument d2 = DocumentList[moveTo];

            DocumentList[moveFrom] = d2;
            DocumentList[moveTo] = d1;
        }

        /// <summary>
        /// Cancel calls Close while OK calls Hide; IsCanceled is what tells the caller which button
        /// ended the dialog.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            IsCanceled = true;
            Close();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            IsCanceled = false;
            Hide();
        }

        private void tsbtnMoveUp_Click(object sender, EventArgs e)
        {
            MoveUp();
        }

        private void tsbtnMoveDown_Click(object sender, EventArgs e)
        {
            MoveDown();
        }

        private void tsbtnDelete_Click(object sender, EventArgs e)
        {
            Delete();
        }
    }
}
