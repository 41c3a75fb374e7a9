/*
 * Four progress stages, one for each ProgressImagesCfg image.
 */
using System.Windows.Forms;
using MHAutoPatchNet.Config;
using MHAutoPatchNet.Services;

namespace MHAutoPatchNet.Controls;

public enum ProgressStage { Empty, Download, Extract, Complete }
