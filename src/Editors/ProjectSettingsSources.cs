/*
 * Gives the printers from ObservableCommand.Observer's SupportedPrinters, or a new empty list when
 * no observer is set.
 */
using System.Collections.Generic;
using PwdiProjectPresentation.ObservableCommands;

namespace PwdiProjectPresentation.Editors
{
    public class ProjectSettingsSources
    {
        public static List<string> Printers
        {
            get { return ObservableCommand.Observer == null ? new List<string>() : ObservableCommand.Observer.SupportedPrinters; }
        }
    }
}
