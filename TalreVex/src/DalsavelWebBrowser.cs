using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TalreVex
{
    /// <summary>
    /// The WebBrowser that shows the editor page. The page calls JS_callback through
    /// window.external with "Name#arg1#arg2..."; the control hands the '#'-split parts to
    /// m_MyForm's JS_callback_Name, whose arguments start at index 1.
    /// </summary>
    [ComVisible(true)]
    public class DalsavelWebBrowser : WebBrowser
    {
        public Form1 m_MyForm;

        public DalsavelWebBrowser()
        {
            ObjectForScripting = this;
        }

        //***************************************************
        public void JS_callback(String sCommand)
        {
            String[] sTable = sCommand.Split(new char[] { '#' });
            MethodInfo method = m_MyForm.GetType().GetMethod("JS_callback_" + sTable[0]);
            method.Invoke(m_MyForm, new object[] { sTable });
        }
    }
}
