/*
 * Toolbar action for workflow documents and their tuples that copies attachments down a chain of
 * linked records. It copies from a BasicDocument to its DbTuple, and from a DbTuple to the
 * DokEwidencji held in its "DokumentKsiegowy" field. Each step calls UpdateAtt with clear set,
 * which deletes every attachment on the target and then recreates each source attachment by name
 * and content, using one transaction per change. When the action starts from a DbTuple, the
 * tuple's attachments are also copied to its linked BasicDocument after the downward pass.
 */
using System;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Workflow;
using Soneta.CRM;
using Soneta.Business.UI;
using Soneta.Business.Db;
using Soneta.Workflow.Dms;
using Soneta.Core.DbTuples;
using Soneta.Core;

[assembly: Worker(typeof(wfExt.FunkcjaPodmienZalaczniki), typeof(BasicDocument))]
[assembly: Worker(typeof(wfExt.FunkcjaPodmienZalaczniki), typeof(DbTuple))]

namespace wfExt
{
    class FunkcjaPodmienZalaczniki
    {
        [Context]
        public GuidedRow Row { get; set; }

        [Context]
        public Context Context { get; set; }

        [Action("Podmien Załączniki",
           Target = ActionTarget.Toolbar)]
        public void PodmienZalaczniki()
        {
            // The worker is registered for BasicDocument and DbTuple. Any other row type does
            // nothing here.
            if (Row is Soneta.Workflow.Dms.BasicDocument)
            {
                PrzepiszZalacznik((Soneta.Workflow.Dms.BasicDocument)Row);
            }
            else if (Row is Soneta.Core.DbTuples.DbTuple)
            {
                var data = (Soneta.Core.DbTuples.DbTuple)Row;
                PrzepiszZalacznikTuple(data);

                if (data.BasicDocument != null)
                {
                    // This runs after the tuple's own copy downward, so the BasicDocument ends up
                    // holding the same attachments as the tuple.
                    UpdateAtt(data, data.BasicDocument, true);                  
                }
            }
               
        }

        public bool IsVisiblePodmienZalaczniki(GuidedRow row)
        {
            return row is Soneta.Workflow.Dms.BasicDocument || row is Soneta.Core.DbTuples.DbTuple;
        }

        /// <summary>
        /// With clear false, a target attachment that has the same name as a source attachment is
        /// deleted and recreated from the source, and target attachments without a match are kept.
        /// Example: source {a, b} and target {a, c} give a target holding c, plus fresh copies of a
        /// and b.
        /// </summary>
        public void UpdateAtt(GuidedRow source, GuidedRow target, bool clear)
        {
            var m = Soneta.Business.Db.BusinessModule.GetInstance(source.Session);

            if (clear)
            {
                foreach (Attachment item in target.Attachments)
                {
                    // Each deletion is committed on its own, so a failure part-way leaves the
                    // earlier deletions in place.
                    using (ITransaction tr = source.Session.Logout(true))
                    {
                        item.Delete();
                        tr.CommitUI();
                    }
                }
            }

            foreach (Attachment att in source.Attachments)
            {
                Soneta.Business.Db.Attachment toEdit = null;
                if (!clear)
                {
                    foreach (Attachment newItem in target.Attachments)
                    {
                        if (newItem.Name == att.Name)
                        {
                            toEdit = newItem;
                        }
                    }
                    if (toEdit != null)
                    {
                        using (ITransaction tr = source.Session.Logout(true))
                        {
                            toEdit.Delete();
                            toEdit = null;
                            tr.CommitUI();
                        }
                    }
                }

                if (toEdit == null)
                {
                    using (ITransaction tr = source.Session.Logout(true))
                    {
                        // The new attachment is bound to the target row and added to the module's
                        // Attachments table before its name and data are set. The content is
                        // copied through a stream saved from the source attachment.
                        toEdit = new Attachment(target, AttachmentType.Data);
                        m.Attachments.AddRow(toEdit);
                        toEdit.Name = att.Name;
                        toEdit.LoadFromStream(att.SaveToStream());
                        tr.CommitUI();
                    }
                }
            }
        }

        public void PrzepiszZalacznik(Soneta.Workflow.Dms.BasicDocument dokument)
        {
            if (dokument.DbTuple != null)
            {
                // The document's attachments replace the tuple's before the tuple passes them on,
                // so the accounting document receives the document's files.
                UpdateAtt(dokument, dokument.DbTuple, true);               
                PrzepiszZalacznikTuple(dokument.DbTuple);
            }
        }

        public void PrzepiszZalacznikTuple(Soneta.Core.DbTuples.DbTuple dokument)
        {
            DokEwidencji egDokument = null;
            try 
            {
                // A missing field, or a value that is not a DokEwidencji, throws and is swallowed.
                // egDokument then stays null and nothing is copied.
                egDokument = (DokEwidencji)dokument.Fields["DokumentKsiegowy"];
            }
            catch { }
            if (egDokument != null)
            {
                UpdateAtt(dokument, egDokument, true);               
                PrzepiszZalacznkiDokEwidencji(egDokument);
            }                
        }

        public void PrzepiszZalacznkiDokEwidencji(Soneta.Core.DokEwidencji dokument)
        {
        }        
    }    
}
