/*
 * Drives the installer's rotating slides: a list of Slide objects, a selected index and a
 * DispatcherTimer whose ticks go to handlers the caller supplies. Setting CurrentSlide stores the
 * index, marks only that slide as Selected and refreshes the selector on MainWindow.InstallPage,
 * so that page must exist before the property is set. The constructor creates the timer enabled
 * with a 20-second interval. Callers attach tick handlers with SetTimerEventHandler and can stop
 * and restart the timer. _loadSlides appends a fixed set of eleven text-only slides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SharedSources;

namespace EvreRix.Models.Slider
{
    /// <summary>
    /// Основной класс слайдера
    /// </summary>
    public class CustomSlider
    {
        /// <summary>
        /// Объект таймер
        /// </summary>
        private readonly DispatcherTimer timerImageChange = new DispatcherTimer();
        /// <summary>
        /// Список слайдов
        /// </summary>
        public List<Slide> Slides { get; } = new List<Slide>();

        //текущий выбранный слайд
        private int _currentSlide;

        /// <summary>
        /// The setter has side effects: after storing the value it calls SetCurrentSlide, which
        /// changes the Selected flags and the UI. The getter returns the stored index with no range
        /// check.
        /// </summary>
        public int CurrentSlide
        {
            get => _currentSlide;
            set
            {
                _currentSlide = value;
                SetCurrentSlide(value);
            }
        }
        public int SlidesCount => Slides.Count;

        /// <summary>
        /// Fade animation from 0 to 0.8 over one second. This class only creates it; callers are
        /// the ones who apply it to a property.
        /// </summary>
        public readonly DoubleAnimation SliderAnimation = new DoubleAnimation(0, 0.8, TimeSpan.FromSeconds(1));
        
        public CustomSlider()
        {
            
            // Turning on IsEnabled starts the DispatcherTimer at once, so it ticks even if
            // StartTimer is never called. Ticks that fire before any handler is attached do
            // nothing.
            timerImageChange.IsEnabled = true;
            SetChangeInterval(20);
        }

        /// <summary>
        /// Возвращает текущий слайд
        /// </summary>
        public Slide GetCurrentSlide()
        {
            
            // The fallback is the first slide, or null when the list is empty.
            Slide currentSlide = null;
            if (Slides.Count > 0)
            {
                currentSlide = Slides[0];
            }
            try
            {
                // An index equal to Slides.Count passes this check, but the indexer then throws,
                // and the empty catch keeps the fallback. A negative index also throws and falls
                // back. For example, with 11 slides and CurrentSlide set to 11, the method returns
                // Slides[0].
                if (CurrentSlide <= Slides.Count)
                {
                    currentSlide = Slides[CurrentSlide];
                }
            }
            catch (Exception)
            {
                //ignore
            }
            
            return currentSlide;
        }

        /// <summary>
        /// Включает слайд
        /// </summary>
        /// <param name="slideIndex"></param>
        private void SetCurrentSlide(int slideIndex)
        {
            try
            {
                // A negative index is ignored completely: no flag changes and no refresh.
                if (slideIndex >= 0)
                {
                    // All flags are cleared first so that only the chosen slide ends up Selected.
                    // If the index is past the end, the indexer below throws after the clearing,
                    // so every slide is left unselected and the refresh is skipped.
                    foreach (Slide s in Slides)
                    {
                        s.Selected = false;
                    }
                    Slides[slideIndex].Selected = true;
                    // Items.Refresh re-reads the selector's items. It is needed because Slide
                    // raises no change notifications, so the bound UI would not see the new
                    // Selected values on its own.
                    MainWindow.InstallPage.sliderSelector.Items.Refresh();
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Устанавливает интервал смены слайдов
        /// </summary>
        public void SetChangeInterval(int seconds)
        {
            try
            {
                // The value is taken in whole seconds. A negative value, or one above
                // Int32.MaxValue milliseconds, makes the Interval setter throw
                // ArgumentOutOfRangeException.
                this.timerImageChange.Interval = new TimeSpan(0, 0, seconds);
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
                // Fallback for rejected input: for example, seconds = -5 or 3000000 ends up as the
                // default 20-second interval.
                this.timerImageChange.Interval = new TimeSpan(0, 0, 20);
            }
        }

        /// <summary>
        /// Устанавливает обработчик события таймера
        /// </summary>
        /// <param name="handler"></param>
        public void SetTimerEventHandler(EventHandler handler)
        {
            // Handlers accumulate. Adding the same delegate twice makes it run twice on each tick.
            timerImageChange.Tick += handler;
        }

        /// <summary>
        /// Запускает таймер
        /// </summary>
        public void StartTimer()
        {
            timerImageChange.Start();
        }

        /// <summary>
        /// Остановка таймера
        /// </summary>
        public void StopTimer()
        {
            // Stop clears IsEnabled. A later StartTimer counts a full interval again from the
            // restart.
            timerImageChange.Stop();
        }

        /// <summary>
        /// Заполняет список слайдов
        /// </summary>
        private void _loadSlides()
        {
            try
            {
                // Slides are appended in display order after any already in the list. None of them
                // sets ImageUri, so SlideFormat stays at its default, png.
                Slides.Add(new Slide()
                {
                    Header = "Toolpath Calculation",
                    Description = "An extensive range of toolpath strategies that work directly with 3D models for the part and the workpiece are available.",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "Robot Simulation",
                    Description = "To guarantee the generated toolpaths are error-free and efficient, TelbeRa Robot offers an advanced module for machining simulation.",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "Machine and Robot Libraries",
                    Description = "The TelbeRa kinematic scheme library includes a wide range of machines from all major manufacturers. You can also create kinematic scheme of your machine for TelbeRa.",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "Robot Position",
                    Description = "Robot programming for the TelbeRa Robot is performed with the robot's position and fixation in space taken into account: floor/wall/shelf/ceiling mount, any position inside a cell is supported. Both 'part to tool' and 'tool to part' configurations are allowed.",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "Additional Axes",
                    Description = "TelbeRa Robot supports simultaneous control of a robot and an unlimited number of linear and rotary positioning axes. For example, the robot can move simultaneously on a rail and do milling, or it can complete the continuous rotary machining of a part with a robot and a rotary table. The additional axes can be either controlled automatically using a set of rules or manually with the special 'robot axes optimizer' feature.",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "10 000 users and growing",
                    Description = "Used for any type of CNC machines and industrial robots programming",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "100 dealers in 54 countries",
                    Description = "In Europe, Australia, Africa, Asia and the US",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "30 years of CAM expertise",
                    Description = "Started at early years of computer science, continuing and growing nowadays",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "Toolpath for your machine",
                    Description = "In TelbeRa, unlike other CAM systems, collisions and exits beyond the axis limits are visible immediately after tool path calculation.",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "Rest material consideration",
                    Description = "At the core of TelbeRa is a concept in which for each subsequent operation the workpiece is the result of a previous operation. Thus, when calculating the tool path, TelbeRa takes into account the result of the previous operation and uses it as a workpiece.",
                    Link = "https://cam-vendor.example/about"
                });
                Slides.Add(new Slide()
                {
                    Header = "One CAM system for all machines",
                    Description =
                        "TelbeRa is a system for the generation of NC programs for the machining of parts on multiaxis milling, lathe, turn mill, EDM machines and machining centers with numeric control. The system permits to create NC programs for machines with various kinematic schemes and can be used with any types of CNC machines.",
                    Link = "https://cam-vendor.example/about"
                });
            }
            catch (Exception e)
            {
                // If an Add fails, the error is logged, and the slides added before the failure
                // stay in the list.
                App.ExceptErrorDebug(e);
            }
        }
    }
}
