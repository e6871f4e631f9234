/*
 * Backing object for an attachment preview form on a BasicDocument. The constructor takes the
 * document from the context and preselects its first attachment. The selection can then be changed
 * by name through ZalacznikName, whose choices come from GetListZalacznikName, and AttachmentData2
 * feeds the selected file to the viewer element built by GetSource. AttachmentData,
 * BiezacyZalcznik and PobierzZalacznik work from the navigator's focused row instead.
 * DodajZalacznik adds the file chosen through Plik and GetListPlik to the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using Soneta.Config;
using Soneta.Workflow;
using Soneta.CRM;
using System.IO;

using Soneta.Business.Db;
using Soneta.Workflow.Dms;

namespace wfExt
{
    class PodgladZalacznikowExtender
    {
        public BasicDocument Doc { get; set; }
        public Context Cx { get; set; }

        public PodgladZalacznikowExtender(Context cx)
        {
            Cx = cx;
            // Doc must be set before Zalaczniki is read, because Zalaczniki builds its view from
            // Doc's attachments.
            Doc = (BasicDocument)cx[typeof(BasicDocument)];         
            // Each read of Zalaczniki creates a new view, so the count check and GetFirst run on
            // separate views. With no attachments, WybranyZalacznik stays null.
            if (Zalaczniki != null && Zalaczniki.Count > 0)
            {
                WybranyZalacznik = (Attachment) Zalaczniki.GetFirst();
            }
        }

        public bool IsForms
        {
            get { return !BusApplication.Instance.Is365; }
        }

        public bool Is365
        {
            get {return BusApplication.Instance.Is365; }
        }

        public UIElement GetSource()
        {
            // Both branches bind to AttachmentData2 and fill the available space. Only the viewer
            // control type differs between the 365 application and the Forms client.
            if (BusApplication.Instance.Is365)
            {
                return new UserControlElement()
                {
                    EditValue = "{AttachmentData2}",
                    Width = "*",                    
                    Height = "*",
                    TypeName = "PdfViewer",                    
                };
            }
            else
            {
                return new UserControlElement()
                {
                    EditValue = "{AttachmentData2}",
                    Width = "*",
                    Height = "*",
                    TypeName = "Soneta.Forms.Controls.PdfiumPdfViewerEdit,Soneta.Forms",
                };
            }             
        }

        public Attachment WybranyZalacznik { get; set; }
        public string ZalacznikName 
        {
            get
            {
                if (WybranyZalacznik != null)
                {
                    return WybranyZalacznik.Name;
                }
                else
                    return "";
            }
            // Picks the first attachment whose name matches exactly, so duplicate names always
            // resolve to the first one. An unknown name leaves the previous selection unchanged.
            set
            {
                foreach (Attachment att in Doc.Attachments)
                {
                    if (att.Name == value)
                    {
                        WybranyZalacznik = att;
                        return;
                    }
                }
            }
        }

        public string[] GetListZalacznikName()
        {
            List<string> rs = new List<string>();
            foreach (Attachment o in Doc.Attachments)
            {
                rs.Add(o.Name);
            }
            return rs.ToArray();
        }

        public NamedStream AttachmentData2
        {
            get
            {
                // Null when nothing is selected, for example on a document that has no
                // attachments.
                return WybranyZalacznik != null ? WybranyZalacznik.DataStream : null;
            }
        }
        public void Odswiez()
        {
            // Signals a change on the session so the form can refresh its bound values after the
            // selection changes.
            Cx.Session.InvokeChanged();            
        }


        public NamedStream AttachmentData
        {
            get
            {
                if (Cx.Contains(typeof(INavigatorContext)))
                {
                    INavigatorContext c = (INavigatorContext)Cx[typeof(INavigatorContext)];
                    try
                    {
                        // Any failure here, such as a focused row that is null or not an
                        // Attachment, is swallowed and yields null. Data is returned only when the
                        // upper-cased extension equals "PDF".
                        Attachment attach = (Attachment)c.FocusedRow;

                        if (attach.Extension.ToUpper() == "PDF")
                        {
                            return attach.DataStream;
                        }
                    }
                    catch { }
                    return null;
                }
                else
                    return null;
            }
        }

        public string BiezacyZalcznik
        {
            get
            {
                if (Cx.Contains(typeof(INavigatorContext)))
                {
                    INavigatorContext c = (INavigatorContext)Cx[typeof(INavigatorContext)];
                    string name;
                    try
                    {
                        Attachment attach = (Attachment)c.FocusedRow;
                        name = attach.Name;
                    }
                    catch
                    {
                        // "nic2" is returned when the focused row cannot be read as an attachment.
                        // "nic" below is returned when the context has no navigator.
                        name = "nic2";
                    }
                    return name;
                }
                else
                    return "nic";
            }
        }

        public View Zalaczniki
        {
            get
            {
                return Doc.Attachments.CreateView();
            }
        }
        
        public bool IsVisible { get { return true; } }

        public void DodajZalacznik()
        {
            // A missing, empty or null path returns without any change and leaves Plik as it is.
            if (!File.Exists(Plik))
            {
                return;
            }

            using (FileStream fs = File.OpenRead(Plik))
            {
                using (ITransaction tr = Doc.Session.Logout(true))
                {
                    Attachment at = new Attachment(Doc, AttachmentType.Data);
                    BusinessModule m = BusinessModule.GetInstance(Cx.Session);
                    m.Attachments.AddRow(at);
                    at.Name = Path.GetFileName(Plik);
                    // The file stream stays open until the transaction commits, because the stream
                    // is the outer using block.
                    at.LoadFromStream(fs);
                    tr.CommitUI();
                }
            }

            // Clearing Plik after a successful add stops a second call from adding the same file
            // again.
            Plik = "";
        }

        public NamedStream PobierzZalacznik()
        {
            if (Cx.Contains(typeof(INavigatorContext)))
            {
                INavigatorContext c = (INavigatorContext)Cx[typeof(INavigatorContext)];               
                try
                {
                    Attachment att = (Attachment) c.FocusedRow;

                    if (att != null)
                    {
                        // The data is produced lazily from the attachment, and the stream carries
                        // the attachment's ID and stamp along with it.
                        NamedStream res = new NamedStream(att.Name, () => att.SaveToStream());
                        res.RecordID = att.ID;
                        res.RecordStamp = att.Stamp;                        
                        Cx.Session.InvokeChanged();
                        return res;
                        
                    }
                }
                catch
                { }
                return null;
            }
            else
                return null;
        }        

        public string Plik { get; set; }

        public object GetListPlik()
        {
            // Returns only a title for the file dialog. The chosen path is read from Plik.
            return new FileDialogInfo { Title = "Wybierz plik" };
        }        
    }    
}
