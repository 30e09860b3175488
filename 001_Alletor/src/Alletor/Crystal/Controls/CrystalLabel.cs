/*
 * Draws its own text and resizes itself to fit that text. The constructor and SetDefaultSize give
 * a 70 by 13 starting size, but each later change of Text or Font replaces it with the size
 * TextRenderer measures for the text in the current font, then calls RedrawControl. OnPaint draws
 * with the same TextRenderer, so the measured size and the drawn text agree.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;
using Alletor.Crystal.Controls;

namespace Alletor.Crystal.Controls
{
    [ToolboxItem(false), DesignerCategory("code"), System.Drawing.ToolboxBitmap(typeof(Label))]
    public class CrystalLabel : CrystalGradientControl
    {
        public CrystalLabel()
        {
            this.Size = new Size(70, 13);
            // UserPaint makes OnPaint below draw the text, ResizeRedraw repaints after the size
            // changes made when text or font change, and the last two styles buffer painting to
            // cut flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        #region Design Methods
        /// <summary>
        /// Set the default size
        /// </summary>
        protected virtual void SetDefaultSize()
        {
            this.Size = new Size(70, 13);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// OnTextChanged Event. Resizes when TextChanges.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(EventArgs e)
        {
            // Size is set before base.OnTextChanged, so TextChanged handlers already see the
            // fitted size.
            this.Size = System.Windows.Forms.TextRenderer.MeasureText(this.Text, this.Font);
            this.RedrawControl();
            base.OnTextChanged(e);
        }
        /// <summary>
        /// OnFontChanged Event. Resizes when the Font changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            this.Size = System.Windows.Forms.TextRenderer.MeasureText(this.Text, this.Font);
            this.RedrawControl();
            base.OnFontChanged(e);
        }
        /// <summary>
        /// OnPaint Event
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            Rectangle rec = new Rectangle(0, 0, this.Width, this.Height);
            System.Windows.Forms.TextRenderer.DrawText(pe.Graphics, this.Text, this.Font, rec, this.ForeColor, Color.Transparent);
            base.OnPaint(pe);
        }

        #endregion


    }
}
