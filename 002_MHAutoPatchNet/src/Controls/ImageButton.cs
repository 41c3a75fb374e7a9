using System.Windows.Forms;

namespace MHAutoPatchNet.Controls;
