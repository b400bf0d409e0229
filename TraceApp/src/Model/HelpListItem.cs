/*
 * Holds one help entry with a title, a description and an image, each raising OnPropertyChanged
 * only when its value actually changes.
 */
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TraceApp.Model
{
    public class HelpListItem : BindableBase
    {
        /// <summary>
        /// Arguments come in title, description, resource order; the third is loaded with
        /// ImageSource.FromResource, so it must name an embedded resource.
        /// </summary>
        public HelpListItem(string t, string d, string i)
        {
            Im = ImageSource.FromResource(i);

            Description = d;
            Title = t;
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                // The static Equals treats null over null as unchanged, so clearing an already
                // empty description raises nothing.
                if (Equals(_description, value))
                    return;

                _description = value;
                OnPropertyChanged();
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (Equals(_title, value))
                    return;

                _title = value;
                OnPropertyChanged();
            }
        }



        private ImageSource _im;
        public ImageSource Im
        {
            get => _im;
            set
            {
                if (Equals(_im, value))
                    return;
                _im = value;
                OnPropertyChanged();
            }
        }
    }
}
