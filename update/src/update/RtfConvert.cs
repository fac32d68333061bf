using System;
using System.Drawing;
using System.Windows.Forms;

namespace update
{
    /// <summary>
    /// Для работы с RichTextBox
    /// </summary>
    internal sealed class RtfConvert : IDisposable
    {
        private RichTextBox richTextBox;
        private RichTextBox addText;
        private bool disposed;

        /// <summary>
        /// Позиция текста в RichTextBox
        /// </summary>
        public enum position
        {
            /// <summary>
            /// В начале
            /// </summary>
            begin = 0,
            /// <summary>
            /// В конце
            /// </summary>
            end =1 
        }
        public enum tip
        {
            /// <summary>
            /// Текст в учетом нумераций абзацев
            /// </summary>
            RichText = 0,
            /// <summary>
            /// Без учета нумераций абзацев
            /// </summary>
            PlainText = 1
        }
     
        public RtfConvert()
        {
            
            richTextBox = new RichTextBox();
            
        }
        /// <summary>
        /// Dispose also disposes globalRichTB, so the caller hands the box over to this object.
        /// </summary>
        public RtfConvert(RichTextBox globalRichTB)
        {
            richTextBox = globalRichTB;
        }


        /// <summary>
        /// Any other tip value leaves the box empty.
        /// </summary>
        public RtfConvert(string text, tip textType):this()
        {
            
            if (textType == tip.RichText)
                richTextBox.Rtf = text;
            else if (textType == tip.PlainText)
                richTextBox.Text = text;
                             
        }

        //--------------------Свойства-------------------

        public string Rtf
        { get { return richTextBox.Rtf; } set { richTextBox.Rtf = value; } }

        public string Text
        { get { return richTextBox.Text; } set { richTextBox.Text = value; } }

        


        //-------------------------Методы---------------------

        private void AddrichTextBox(position ps, RichTextBox source)
        {
            try
            {
                // For begin, the caret moves to 0 so the inserted content goes before the existing
                // text.
                if (ps == position.begin)
                {
                    richTextBox.AppendText("\n");
                    richTextBox.SelectionStart = 0;
                }
                if (ps == position.end)
                {
                    // For end, the newline is added to the source and the caret goes after the
                    // existing text. On an empty target the selection is left where it is.
                    source.AppendText("\n");
                    if (richTextBox.TextLength > 0)
                        richTextBox.SelectionStart = richTextBox.TextLength;
                }
            }
            catch { }
            // Copying SelectedRtf keeps the source's fonts and colors. It replaces the current
            // selection in the target, and this happens even if positioning above failed.
            // Mono's SelectAll selects nothing right after Rtf is set unless the caret was placed.
            source.SelectionStart = 0;
            source.SelectAll();
            try
            {
                richTextBox.SelectedRtf = source.SelectedRtf;
            }
            catch (NullReferenceException)
            {
                // Mono fails to place the caret after an insert at the start; the text is in by then.
            }
            
        }

        /// <summary>
        /// Applies to the whole text of rich, not just new text.
        /// </summary>
        private void AddFontAndColor(RichTextBox rich, Font font, Color color)
        {
            rich.SelectAll();
            rich.SelectionFont = font;
            rich.SelectionColor = color;
                    
        }

        /// <summary>
        /// Добавить атрибуты для текста
        /// </summary>
        /// <param name="font">Шрифт</param>
        /// <param name="color">Цвет текста</param>
        public void AddFontAndColor(Font font, Color color)
        {
            AddFontAndColor(richTextBox, font, color);
        }

        /// <summary>
        /// Добавить к основному тексту RichTextBox(с сохранением шрифтов и цвета)
        /// </summary>
        /// <param name="rtf">RichText текст</param>
        /// <param name="ps">Позиция</param>
        public void AddRTF(string rtf, RtfConvert.position ps)
        {
            // The temporary box is disposed only after its RTF has been copied into the target.
            using (var addrich = new RichTextBox())
            {
                addrich.Rtf = rtf;
                AddrichTextBox(ps, addrich);
            }

        }

       

        /// <summary>
        /// Добавить к основному тексту RichTextBox
        /// </summary>
        /// <param name="text">Текст для добавления</param>
        /// <param name="ps">Позиция</param>
        public void AddText(string text, RtfConvert.position ps)
        {
            using (var addrich = new RichTextBox())
            {
                addrich.Text = text;
                AddrichTextBox(ps, addrich);
            }
        }

        /// <summary>
        /// Добавка текста с атрибутом 
        /// </summary>
        /// <param name="text">Текст для добавления</param>
        /// <param name="ps">Позиция</param>
        /// <param name="font">Шрифт</param>
        /// <param name="color">Цвет</param>
        public void AddText(string text, RtfConvert.position ps, Font font, Color color)
        {
            using (var addrich = new RichTextBox())
            {
                addrich.Text = text;
                // Formatting is applied to the temporary box before insertion, so only the added
                // text gets this font and color.
                AddFontAndColor(addrich, font, color);
                AddrichTextBox(ps, addrich);
            }
        }

        /// <summary>
        /// Очистка
        /// </summary>
        public void Clear()
        {
            if (disposed)
                throw new ObjectDisposedException("RtfConvert");
            richTextBox?.Clear();
            
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Set first so that a repeated call returns at the top.
            disposed = true; // чтобы вызов dispose сработал только один рах

            if (disposing)
            {
                // Освобождаем управляемые ресурсы, т.е. то, чем владеем непосредственно
                addText?.Dispose();
                addText = null;
                richTextBox?.Dispose();
                richTextBox = null;
            }

        }

    }
}
