using System;using System.Collections.Generic;using System.IO;using System.Runtime.Serialization;using System.Runtime.Serialization.Formatters.Soap;using System.Text;using System.Windows.Forms;using System.Xml;internal sealed class ToolNotFoundException:Exception{internal ToolNotFoundException(string message):base(message){}
}
