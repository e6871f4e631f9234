// A plain stand-in for the enova365 host, not the product: documents, tuples, OCR, fixed assets and
// types as wfExt calls them, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Workflow.Dms;

namespace Soneta.Core
{
    public interface IDokument
    {
        Session Session { get; }
        FeatureCollection Features { get; }
    }

    public class DokEwidencji : GuidedRow, IDokument { }
}

namespace Soneta.Core.DbTuples
{
    public class DbTupleDefinition
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
    }

    public class DbTuple : GuidedRow, Soneta.Core.IDokument
    {
        public DbTupleDefinition Definicja { get; set; }
        public FeatureCollection Fields { get; } = new FeatureCollection();
        public List<DbTupleRel> Relations { get; } = new List<DbTupleRel>();
        public BasicDocument BasicDocument { get { return Session.Rows.OfType<BasicDocument>().FirstOrDefault(d => d.DbTuple == this); } }
    }

    public class DbTupleRel : GuidedRow
    {
        public DbTupleDefinition Definicja { get; set; }
    }
}

namespace Soneta.Core.Ocr
{
    public static class OcrFactories
    {
        public static OcrMapping MakeOcrMappingWithoutUi() { return new OcrMapping(); }
    }

    /// <summary>Stands in for the host's OCR service: the document it makes holds a copy of the attachment.</summary>
    public class OcrMapping
    {
        public BasicDocument MakeOcrAndMap(Context cx, Attachment attachment)
        {
            BasicDocument document = new BasicDocument();
            cx.Session.AddRow(document);
            Attachment copy = new Attachment(document, AttachmentType.Data) { Name = attachment.Name };
            cx.Session.AddRow(copy);
            copy.LoadFromStream(attachment.SaveToStream());
            return document;
        }
    }
}

namespace Soneta.Handel
{
    public class DokumentHandlowy : GuidedRow, Soneta.Core.IDokument { }
}

namespace Soneta.Zadania
{
    public class Zadanie : GuidedRow, Soneta.Core.IDokument { }
}

namespace Soneta.SrodkiTrwale
{
    public class SrodekTrwalyBase : GuidedRow { }

    public class SrodekTrwalyBaseHistoria : GuidedRow
    {
        public SrodekTrwalyBase Srodek { get; set; }
    }
}

namespace Soneta.Types
{
    public struct Date
    {
        readonly DateTime value;

        public Date(int year, int month, int day) { value = new DateTime(year, month, day); }
        public static Date Today { get { return new Date(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day); } }
        public static explicit operator DateTime(Date date) { return date.value; }
        public override string ToString() { return value.ToString("yyyy-MM-dd"); }
    }

    public struct FromTo { }
}
