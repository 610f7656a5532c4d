/*
 * Plays storyboard animations on this view when RayfinVM, on the main view model, reports events.
 * At initialization the view takes an IDispatcher from SimpleIoc and passes two handlers to
 * RayfinVM.ats. It reads the view model from application resources, so that resource must be set
 * before the view initializes. Both handlers go through the dispatcher to PlayAnimations.
 */
using SoldeNiaTools.Extras.IOC;
using SoldeNiaTools.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for UserControl5.xaml
    /// </summary>
    public sealed partial class PulseView : UserControl
    {


        /// <summary>
        /// Null until OnViewInitialized runs; both handlers call through it.
        /// </summary>
        IDispatcher dispatcher;
        public PulseView()
        {
            Initialized += OnViewInitialized;

            InitializeComponent();
        }


        /// <summary>
        /// FindResource throws if the key is not found; Begin(this) resolves the storyboard's
        /// targets within this control.
        /// </summary>
        private void PlayPulse()
        {
            (FindResource(ResourceStrings.agp(222090736)) as System.Windows.Media.Animation.Storyboard).Begin(this);
        }

        private void OnViewInitialized(object sender, EventArgs e)
        {
            // The dispatcher is fetched before subscribing, so an event raised at once finds it.
            dispatcher = SimpleIoc.Default.GetInstance<IDispatcher>();

            // The as cast yields null when the resource is missing or of another type, and the
            // next line would then throw.
            MainViewModel mainViewModel = Application.Current.Resources[ResourceStrings.agp(222089460)] as MainViewModel;
            mainViewModel.RayfinVM.ats(new EventHandler(OnPulseRequested));
            mainViewModel.RayfinVM.ats(new EventHandler<bool?>(OnResultReceived));
        }

        private void OnResultReceived(object sender, bool? result)
        {
            // The bool? result is ignored, so a result event and a pulse request both play the
            // same animations.
            dispatcher.Invoke(() => { PlayAnimations(); });
        }

        private void OnPulseRequested(object sender, EventArgs e)
        {
            try
            {
                // An exception from this Invoke call is written to the console instead of reaching
                // the code that raised the event.
                dispatcher.Invoke(PlayAnimations);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Starts the storyboard for this key first, then the pulse storyboard.
        /// </summary>
        private void PlayAnimations()
        {
            (FindResource(ResourceStrings.agp(222090630)) as System.Windows.Media.Animation.Storyboard).Begin(this);
            PlayPulse();
        }
    }

}
