/*
 * Data holder for one slider item: header, description, link, image URI and format, plus the
 * Selected flag that CustomSlider toggles. It raises no property-change notifications.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvreRix.Models.Slider
{
    /// <summary>
    /// Класс слайда
    /// </summary>
    public class Slide
    {
        //формат изображения
        public enum ImageFormat
        {
            png, svg
        }

        public Slide()
        {
        }

        public Slide(Uri imageUri, string header, string description, string link = "", ImageFormat format = ImageFormat.png)
        {
            ImageUri = imageUri;
            Header = header;
            Description = description;
            // Link is assigned only for a non-empty argument, so with the default empty link it
            // stays null rather than becoming an empty string.
            if (link.Length > 0)
                Link = link;
            SlideFormat = format;
        }

        //формат изображения
        public ImageFormat SlideFormat { get; set; }

        //заголовок
        public string Header { get; set; }

        //uri картинки
        public Uri ImageUri { get; set; }

        //описание
        public string Description { get; set; }

        //ссылка
        public string Link { get; set; }

        //выбран или нет
        public bool Selected { get; set; }
    }
}
