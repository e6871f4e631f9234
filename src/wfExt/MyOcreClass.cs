/*
 * Menu and toolbar action on an attachment that runs OCR on it and maps the result without showing
 * any UI. The value the mapping returns becomes the action's result. Before the call, a fresh
 * context is cloned for the attachment's session and seeded with the attachment.
 */
using System;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Core.Ocr;

[assembly: Worker(typeof(wfExt.MyOcreClass), typeof(Attachment))]

namespace wfExt
{    
    public class MyOcreClass
    {
        private Context cx;

        [Context]
        public Context Cx
        {
            get { return this.cx; }
            set { this.cx = value; }
        }

        [Context]
        public Attachment Zalacznik { get; set; }

        [Action("Stworz BasicDoc", Target = ActionTarget.Menu | ActionTarget.ToolbarWithText, Icon = ActionIcon.BookOpen, Mode = ActionMode.Progress)]
        public object StworzDokument() 
        {            
            Context cx = Context.Empty.Clone(Zalacznik.Session);
            cx.Set(this.Zalacznik);
            return OcrFactories.MakeOcrMappingWithoutUi().MakeOcrAndMap(cx, this.Zalacznik);
        }        
    }
}
