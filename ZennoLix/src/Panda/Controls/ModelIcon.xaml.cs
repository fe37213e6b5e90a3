/*
 * ModelIcon is a tile showing a model's name and image with an optional tooltip, tagged with a
 * DeviceType fixed at construction. Name and image are stored straight in the named label and
 * image elements rather than in fields, so their getters read the controls back.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace ZennoLix.Panda.Controls
{
    public partial class ModelIcon : UserControl
    {
        public string ModelName
        {
            get
            {
                return labName.Content.ToString();
            }
            set 
            {
                labName.Content = value;
            }
        }

        public ImageSource IconSource
        {
            get
            {
                return imgModel.Source;
            }
            set
            {
                imgModel.Source = value;
            }
        }

        /// <summary>
        /// The setter is the only accessor. A null or empty string clears the tooltip, so no empty
        /// tooltip pops up on hover.
        /// </summary>
        public string Description
        {
            set
            {
                if ((value == null) || (value.Length == 0))
                    ToolTip = null;
                else
                    ToolTip = value;
            }
        }

        private DeviceType m_Type;
        public DeviceType Type { get { return m_Type; } }

        /// <summary>
        /// InitializeComponent must run first because ModelName and the image are written into
        /// labName and imgModel, which it creates. The type is stored once, and Type only exposes
        /// it for reading.
        /// </summary>
        public ModelIcon(string name, DeviceType type, ImageSource img)
        {
            InitializeComponent();

            m_Type = type;
            ModelName = name;
            imgModel.Source = img;
        }
    }
}
