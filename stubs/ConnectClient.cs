// Stand-in for the online project service's client: a plain local list of projects, read from a
// text file with one project a line (id, name, then key=value attributes, separated by tabs), and a
// small window to choose one of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PwdiProjectPresentation.ConnectClient
{
    public class ProjectInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Attributes { get; set; }
        public override string ToString() { return Name; }
    }

    public class ConnectClient
    {
        /// <summary>
        /// The client in use; the host points it at its list of projects.
        /// </summary>
        public static ConnectClient Instance { get; set; } = new ConnectClient(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OnlineProjects.txt"));

        private readonly string _listFile;

        public ConnectClient(string listFile)
        {
            _listFile = listFile;
        }

        public List<ProjectInfo> Projects
        {
            get
            {
                if (!File.Exists(_listFile)) return new List<ProjectInfo>();
                return File.ReadAllLines(_listFile).Select(l => l.Split('\t')).Where(f => f.Length >= 2)
                    .Select(f => new ProjectInfo
                    {
                        Id = f[0],
                        Name = f[1],
                        Attributes = f.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2)
                            .ToDictionary(a => a[0], a => a[1])
                    }).ToList();
            }
        }

        /// <summary>
        /// Null when the project is unknown.
        /// </summary>
        public ProjectInfo GetProjectInfo(string id)
        {
            return Projects.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lets the user choose a project; false when cancelled.
        /// </summary>
        public bool ChooseProject(string title, int flags, ref string id, ref string name)
        {
            using (var form = new Form { Text = title, Width = 360, Height = 300, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListBox { Dock = DockStyle.Fill };
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                list.Items.AddRange(Projects.ToArray<object>());
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                var chosen = form.ShowDialog() == DialogResult.OK ? list.SelectedItem as ProjectInfo : null;
                if (chosen == null) return false;
                id = chosen.Id;
                name = chosen.Name;
                return true;
            }
        }
    }
}
