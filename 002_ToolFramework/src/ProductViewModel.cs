/*
 * Holds one advertised product for binding: a displayed name, link and image, two alternate sets
 * numbered 1 and 2, and a description. Every setter stores the value and raises PropertyChanged
 * with the property's name. A bound view therefore refreshes after each assignment, even when the
 * same value is assigned again.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Tool.Framework
{
    public class ProductViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// String fields start empty rather than null; the image fields start null.
        /// </summary>
        string m_Name = "";
        string m_Name1 = "";
        string m_Name2 = "";
        string m_Url = "";
        string m_Url1 = "";
        string m_Url2 = "";
        string m_Desc = "";
        BitmapImage m_Image;
        BitmapImage m_Image1;
        BitmapImage m_Image2;
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Name1
        {
            get
            {
                return m_Name1;
            }
            set
            {
                m_Name1 = value;
                OnPropertyChanged("Name1");
            }
        }

        

        public string Name2
        {
            get
            {
                return m_Name2;
            }
            set
            {
                m_Name2 = value;
                OnPropertyChanged("Name2");
            }
        }

        /// <summary>
        /// Null when no image was decoded; a bound image element then shows nothing.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                return m_Image;
            }
            set
            {
                m_Image = value;
                OnPropertyChanged("Image");
            }
        }

        public BitmapImage Image1
        {
            get
            {
                return m_Image1;
            }
            set
            {
                m_Image1 = value;
                OnPropertyChanged("Image1");
            }
        }

        public BitmapImage Image2
        {
            get
            {
                return m_Image2;
            }
            set
            {
                m_Image2 = value;
                OnPropertyChanged("Image2");
            }
        }

        public string Url
        {
            get
            {
                return m_Url;
            }
            set
            {
                m_Url = value;
                OnPropertyChanged("Url");
            }
        }

        public string Url1
        {
            get
            {
                return m_Url1;
            }
            set
            {
                m_Url1 = value;
                OnPropertyChanged("Url1");
            }
        }

        

        public string Url2
        {
            get
            {
                return m_Url2;
            }
            set
            {
                m_Url2 = value;
                OnPropertyChanged("Url2");
            }
        }

        public string Desc
        {
            get
            {
                return m_Desc;
            }
            set
            {
                m_Desc = value;
                OnPropertyChanged("Desc");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only when a handler is attached. The name passed must match the property name
        /// exactly, or bindings miss the change.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
