using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace JALRAVIO.Tools
{
    /// <summary>
    /// Property grid editor of a folder setting: a folder dialog opened on the current value.
    /// </summary>
    public class PropertyGridFileSelector : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// The chosen folder, or the old value when the dialog is cancelled.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = value as string })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : value;
            }
        }
    }
}
