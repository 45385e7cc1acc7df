/*
 * Shows the population of one evolution as a vertical stack of EvoCanvasElement views and drives
 * the evolve, save, load, MIDI-input, instrument, key and base-volume controls around it.
 * setEvolutionKeys binds the control to an evolution pair, subscribes to its genotype list and
 * lays out one element per individual. Elements come from a pool that only grows, and
 * eveTopLocations records where each element of the latest layout sits. Collapse and expand
 * animations read those positions. setNetworkView and setInstrumentSelector must be called before
 * the network-view click or the load button is used, since those handlers use the views they
 * store. Playback and volume state live on the shared MasterPlaybackManager, and this control
 * reads and writes that state rather than keeping its own copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using MaestroLibrary.Sequencing;
using NEAT.Evolution;
using System.Collections.Specialized;
using System.Windows.Media.Animation;
using MaestroLibrary.Settings;
using MaestroLibrary;
using MaestroLibrary.MasterManagers;
using PrinoZa.Playback;
using PrinoZa;
using System.IO;
using NEATVisuals.InstrumentSelection;
using NEAT;
using NEAT.Genetics;
using NEAT.MasterManagers;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for MagicEvolutionCanvas.xaml
    /// </summary>
    public partial class MagicEvolutionCanvas : UserControl
    {
        #region Properties

        /// <summary>
        /// Per-evolution output track settings, replaced in setEvolutionKeys; the metadata default
        /// is a single OutputTrackSettings instance created once when the property is registered.
        /// </summary>
        public static readonly DependencyProperty OutputSettingsProperty =
                        DependencyProperty.Register("OutputSettings", typeof(OutputTrackSettings), typeof(MagicEvolutionCanvas),
                        new UIPropertyMetadata(OutputTrackSettings.DefaultOutputSettings()));

        /// <summary>
        /// Mirrors the playback manager's base track volume through the binding made in
        /// setVolumeBinding; each change runs baseVolumePropertyChangedCallback to redraw the
        /// volume bar.
        /// </summary>
        public static readonly DependencyProperty BaseTrackVolumeProperty =
            DependencyProperty.Register("BaseTrackVolume", typeof(double), typeof(MagicEvolutionCanvas),
            new UIPropertyMetadata(1.0, new PropertyChangedCallback(baseVolumePropertyChangedCallback)));

        public OutputTrackSettings OutputSettings
        {
            get { return (OutputTrackSettings)GetValue(OutputSettingsProperty); }
            set { SetValue(OutputSettingsProperty, value); }
        }

		public double BaseTrackVolume {
			get { return (double)GetValue(BaseTrackVolumeProperty); }
			set { SetValue(BaseTrackVolumeProperty, value); }
		}
		#endregion

        /// <summary>
        /// Signature for the collapse toggle queued through Dispatcher.BeginInvoke in the
        /// right-click handler.
        /// </summary>
        delegate void BDelegate(bool collapse);

        MaestroNetworkView NetworkView;
        /// <summary>
        /// Shorthand for the shared evolution manager, indexed first by the multi key and then by
        /// the single evolution key.
        /// </summary>
        MasterEvolutionManager mem { get { return MasterEvolutionManager.SharedEvolutionManager; } }

        /// <summary>
        /// Tick range passed to setEvolutionKeys.
        /// </summary>
        double startTick, endTick;
        bool wasPlaying;

        /// <summary>
        /// Currently bound evolution pair; a memKey of -1 means none is bound yet, so there is
        /// nothing to deregister.
        /// </summary>
        int memKey = -1, semKey = -1;
        double standardElementHeight = 200;
        double eveBuffer = 15;
        double startHeight = 0;

        /// <summary>
        /// One top coordinate for each element in the latest layout, in pool order; its Count is
        /// how many pooled elements are on the canvas.
        /// </summary>
        List<double> eveTopLocations = new List<double>();
		
        /// <summary>
        /// Pool of reusable elements; it only grows, and entries past the current population stay
        /// off the canvas.
        /// </summary>
        List<EvoCanvasElement> canvasIndividuals = new List<EvoCanvasElement>();

        private bool dataBound = false;
        bool collapsed = false;
        double animationSeconds = 0.5;
        double xsani = 3;
        bool animating = false;
        /// <summary>
        /// Times at which each popup last closed, used to swallow the click that closed the popup
        /// so it does not reopen at once.
        /// </summary>
        DateTime evoClose = DateTime.MinValue, keyClose = DateTime.MinValue;
        
        /// <summary>
        /// Elements whose library objects were loaded when the MIDI input panel opened;
        /// loseMidiHandle reloads them on cancel.
        /// </summary>
        List<EvoCanvasElement> previousSelected = new List<EvoCanvasElement>();

        public MagicEvolutionCanvas() {
			InitializeComponent();
			// The MIDI input panel reports Done and Cancel through these callbacks rather than
			// through routed events.
			MidiInputs.DoneClick = doneMidiHandle;
			MidiInputs.CancelClick = loseMidiHandle;
		}

        public void setNetworkView(MaestroNetworkView networkView) {
            NetworkView = networkView;
        }

        //we pass the start and end tick so that the display area for each individual is the same
        //and the scale is the same across all individuals.  
        //it makes it easier to compare individuals
        //we don't want them to be sequenced synchronously - so we will sequence each phenotype
        // over the same length of time, but starting at each individuals' onset will remove any 
        // bias with starting times.
        public void setEvolutionKeys(int multiKey, int semKey, double start, double end) {
            // The volume binding is made only once, on the first evolution bound.
            if (!dataBound)
                setVolumeBinding();

            //if another player was bound, deregister before doing stuff
            if (memKey != -1)
                MasterEvolutionManager.SharedEvolutionManager[memKey][this.semKey].deregisterGenotypeListCallbacks(
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler(evolutionChangedEventHandler));
            
            // The new keys are stored before registering, so later callbacks and handlers index
            // the new evolution.
            memKey = multiKey;
            this.semKey = semKey;
            startTick = start;
            endTick = end;

            MasterEvolutionManager.SharedEvolutionManager[memKey][semKey].registerGenotypeListCallbacks(
                new System.Collections.Specialized.NotifyCollectionChangedEventHandler(evolutionChangedEventHandler));
            
            //sets the output settings for the given evolution
            OutputSettings = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semKey).outTrackSettings;
            
            //forces the evocanvaselements to exist and setslibrary objects (so they can be played).
            // A failed start has no population until MIDI Inputs -> Done restarts it.
            if (mem[memKey][semKey].AllGenerationHistory.Count > 0)
                updateDisplay(autoselectFirst: true);
        }

        /// <summary>
        /// Binds BaseTrackVolume to the shared playback manager, so volume changes made elsewhere
        /// also redraw this control's bar.
        /// </summary>
        void setVolumeBinding() {
            dataBound = true;

            var b = new Binding();
			b.Source = MasterPlaybackManager.SharedPlaybackManager;
			b.Path = new PropertyPath("BaseTrackVolume");
			// Any existing binding is cleared before SetBinding replaces it.
			if (BindingOperations.IsDataBound(this, BaseTrackVolumeProperty)) BindingOperations.ClearBinding(this, BaseTrackVolumeProperty);
			this.SetBinding(MagicEvolutionCanvas.BaseTrackVolumeProperty, b);
        }

        void updateDisplay(bool autoselectFirst = false) {
            setObjectsVisually(grabEvolutionObjects(), autoselectFirst);
        }

        /// <summary>
        /// Wraps every timeless output key of the bound evolution in a new LibraryObject, in key
        /// order.
        /// </summary>
        List<LibraryObject> grabEvolutionObjects() {
            return mem[memKey][semKey].TimelessDataOutputKeys.Select(x => new LibraryObject(x)).ToList();
        }

        /// <summary>
        /// Rebuilds the stack: each individual goes to the next pooled element at a stride of
        /// element height plus buffer. For example, three individuals get tops 0, 215 and 430, and
        /// the canvas height becomes 645. When autoselectFirst is true the list must be non-empty,
        /// because element 0's object is loaded into the player.
        /// </summary>
        void setObjectsVisually(List<LibraryObject> selectedIndividuals, bool autoselectFirst) {
            double top = startHeight;

            //clear all
            foreach (EvoCanvasElement d in canvasIndividuals) {
                // Every pooled element is removed, including ones past the old layout, so stale
                // elements never stay on screen.
                MasterCanvas.Children.Remove(d);
            }

            //setting width and size
            ensureEnoughEves(selectedIndividuals.Count);
            // Cleared after the pool has grown; the loop below refills it with one top per placed
            // element.
            eveTopLocations.Clear();

            int i= 0;
            foreach(var l in selectedIndividuals) {
                var eve = canvasIndividuals[i++];
                //set to standard size
                eve.Height = standardElementHeight;
                //bind the width to our width
                var b = new Binding();
                // Each element's width follows the canvas's ActualWidth, so resizing the canvas
                // resizes every row.
                b.ElementName = MasterCanvas.Name;
                b.Path = new PropertyPath("ActualWidth");
                if (BindingOperations.IsDataBound(eve, Canvas.WidthProperty)) BindingOperations.ClearBinding(eve, Canvas.WidthProperty);
                eve.SetBinding(Canvas.WidthProperty, b);

                //make sure our notes are ready
                l.NotesToDisplay(GenotypeNetworkType.Pitch, 0.0, l.TotalObjectTime, null);

                //set library object
                eve.LibraryObject = l;

                //add to canvas
                MasterCanvas.Children.Add(eve);

                //set y position
                Canvas.SetTop(eve, top);
                eveTopLocations.Add(top);

                //to next top
                top += eve.Height + eveBuffer;
            }

            // The canvas height is set to the end of the last row so the scroller can reach every
            // element.
            MasterCanvas.Height = top;

            if (autoselectFirst)
                autoSelectFirst(selectedIndividuals[0]);
        }

        /// <summary>
        /// Loads one object into the shared player over its full length, from 0 to TotalObjectTime.
        /// </summary>
        void autoSelectFirst(LibraryObject first) {
            //load the first individual into the player
            MasterPlaybackManager.SharedPlaybackManager.loadLibraryObject(first, 0.0, first.TotalObjectTime, null);
        }
		

        /// <summary>
        /// Any change to the bound genotype list rebuilds the whole layout without changing what
        /// the player has loaded.
        /// </summary>
        void evolutionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e) {
            updateDisplay();
        }

        /// <summary>
        /// Creates elements only from the current pool size up to count, so each element gets its
        /// two handlers exactly once; a smaller count leaves the pool unchanged.
        /// </summary>
        void ensureEnoughEves(int count) {
            for (int i = canvasIndividuals.Count; i < count; i++) {
                var eve = new EvoCanvasElement();
                eve.RightMouseClickInside += eve_PreviewMouseRightButtonUp;
                eve.NetworkViewClick += eve_ViewNetwork;
                canvasIndividuals.Add(eve);
            }
            // When fewer than 10 individuals are requested, writes the pool size and the requested
            // count to the console.
            if (count < 10)
                System.Console.WriteLine("Individuals: " + canvasIndividuals.Count + " descnt: " + count);
        }

        /// <summary>
        /// Points the stored network view at the clicked genome and opens it; setNetworkView must
        /// have been called first.
        /// </summary>
        void eve_ViewNetwork(UIElement sender, int genomeKey) {
            NetworkView.GenomeIDToView = genomeKey;
            NetworkView.ShowHandlerDialog(null);
        }


        /// <summary>
        /// Right-clicks are ignored while the collapse animation runs, because only that
        /// animation's completion clears the flag.
        /// </summary>
        void eve_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            if (animating)
                return;
            
            // The queued lambda reads the collapsed field when it runs, not the argument passed to
            // BeginInvoke.
            this.Dispatcher.BeginInvoke(new BDelegate((collapse) => {
                if (!collapsed)
                    collapseEveElements(sender);
                else
                    expandEveElements(sender);
            }), collapsed);
        }

        EvoCanvasElement focusedElement;
        /// <summary>
        /// Focuses one element: it slides to the top of the canvas, all other laid-out elements
        /// fade to transparent, and the canvas height shrinks to that one row. For example, with
        /// startHeight 0 the height becomes 0 + 200 + 15 = 215. Elements that fade keep their
        /// Canvas.Top, and expandEveElements relies on this.
        /// </summary>
        void collapseEveElements(object sender) {
            collapsed = true;
            bool collapsing = true;
            double top = startHeight, expandedH = startHeight, collapsedH = startHeight;
            double ani = animationSeconds;

            //hide the others
            foreach (EvoCanvasElement eve in canvasIndividuals.Take(eveTopLocations.Count)) {
                // Heights are summed only for elements up to and including the focused one.
                if(collapsing)
                    collapsedH += eve.Height + eveBuffer;
                
                // The sender is compared by reference, so only the element that raised the
                // right-click is kept visible.
                if (eve == sender) {
                    collapsing = false;
                    focusedElement = eve;
                    //move top
                    var top_move_anim = new DoubleAnimation(startHeight, new Duration(TimeSpan.FromSeconds(animationSeconds)));
                    eve.BeginAnimation(Canvas.TopProperty, top_move_anim);

                    expandedH += eve.Height + eveBuffer;
                    
                    top += eve.Height + eveBuffer;
                }
                else {
                    var opac_anim = new DoubleAnimation(0.0, new Duration(TimeSpan.FromSeconds(ani)));
                    eve.BeginAnimation(Canvas.OpacityProperty, opac_anim);
                }
            }

            animating = true;

            // animating is cleared only when the height animation completes, so right-clicks stay
            // blocked for animationSeconds seconds.
            var heightAni = new DoubleAnimation(expandedH, new Duration(TimeSpan.FromSeconds(animationSeconds)));
            heightAni.Completed += (s, e) => {
                animating = false;
            };
            MasterCanvas.BeginAnimation(Canvas.HeightProperty, heightAni);
        }

        /// <summary>
        /// Fades every laid-out element back in and returns the focused one to its stored top. The
        /// canvas height is animated to the last stored top plus one stride; for example, tops 0,
        /// 215 and 430 give 645. With followExpandingIndividual false the scroller also jumps to
        /// the top, which the evolve button uses after a new generation.
        /// </summary>
        void expandEveElements(object sender, bool followExpandingIndividual = true) {
            collapsed = false;
            int ix = 0;
            double top = startHeight;
            // Only the elements of the last layout are on the canvas; eveTopLocations holds one
            // entry for each of them, in the same order.
            foreach (EvoCanvasElement eve in canvasIndividuals.Take(eveTopLocations.Count)) {
                // Positions come from the last layout, not from the elements' current Canvas.Top,
                // which the collapse animation changed.
                top = eveTopLocations[ix];

                var opac_anim = new DoubleAnimation(1.0, new Duration(TimeSpan.FromSeconds(animationSeconds)));
                eve.BeginAnimation(Canvas.OpacityProperty, opac_anim);

                if (eve == sender) {
                    // Only the sender moves; the other elements never left their places, they were
                    // only faded.
                    animateFocusedElement(eve, ix);

                    ix++;
                    top += standardElementHeight + eveBuffer;
                }
                else {
                    ix++;
                    top += standardElementHeight + eveBuffer;
                }
            }
                var heightAni = new DoubleAnimation(top, new Duration(TimeSpan.FromSeconds(animationSeconds)));
                MasterCanvas.BeginAnimation(Canvas.HeightProperty, heightAni);

            //scroll to top of element canvas so that the element is further visible
            if(!followExpandingIndividual) {
                CanvasScroller.ScrollToTop();
            }
        }

		/// <summary>
		/// Refreshes the elements from the current population of the first single evolution under
		/// memKey. When the population size equals the pool size, each element just receives a new
		/// LibraryObject in place. Otherwise the stack is rebuilt the same way as in
		/// setObjectsVisually, except objects are assigned through setMultiIndividual and notes are
		/// not prepared first.
		/// </summary>
		public void flashIndividualDisplays() {
            //get the evolution key
            var multikeys = mem.getSingleEvolutionKeys(memKey);
            var evolution = multikeys[0];
            var genotypeList = mem[memKey][evolution].CurrentPopulation;
            //if our library objects are in sync, just update the library
            if (genotypeList.Count == canvasIndividuals.Count) {
                for (int i = 0; i < mem[memKey][evolution].CurrentPopulation.Count; i++) {
                    canvasIndividuals[i].setMultiIndividual(new LibraryObject(mem[memKey][evolution][i].TimelessOutputKey));
                }
            }
            //otherwise we need to re-initialize everything - this happens if the a new network is loaded from file
            //ideally, we would do something more efficient, but this should only happen every so often... hopefully
            else {
                //clear library objects
                ensureEnoughEves(genotypeList.Count);

                //create the library objects
                List<LibraryObject> objectList = new List<LibraryObject>();
                for (int i = 0; i < mem[memKey][evolution].CurrentPopulation.Count; i++) {
                    objectList.Add(new LibraryObject(mem[memKey][evolution][i].TimelessOutputKey));
                }

                double top = startHeight;

                //clear all
                foreach (EvoCanvasElement d in canvasIndividuals) {
                    MasterCanvas.Children.Remove(d);
                }

                //setting width and size
                ensureEnoughEves(objectList.Count);
                eveTopLocations.Clear();

                int j = 0;
                foreach (var l in objectList) {
                    var eve = canvasIndividuals[j++];
                    //set to standard size
                    eve.Height = standardElementHeight;
                    //bind the width to our width
                    var b = new Binding();
                    // Each rebuilt row is bound to the canvas width, as in setObjectsVisually.
                    b.ElementName = MasterCanvas.Name;
                    b.Path = new PropertyPath("ActualWidth");
                    if (BindingOperations.IsDataBound(eve, Canvas.WidthProperty)) BindingOperations.ClearBinding(eve, Canvas.WidthProperty);
                    eve.SetBinding(Canvas.WidthProperty, b);

                    //set library object
                    eve.setMultiIndividual(l);

                    //add to canvas
                    MasterCanvas.Children.Add(eve);

                    //set y position
                    Canvas.SetTop(eve, top);
                    eveTopLocations.Add(top);

                    //to next top
                    top += eve.Height + eveBuffer;
                }

                MasterCanvas.Height = top;
            }
        }

        /// <summary>
        /// Moves an element back to its stored layout top over the standard animation time; ix must
        /// be a valid index into eveTopLocations.
        /// </summary>
        void animateFocusedElement(EvoCanvasElement eve, int ix) {
            var top_move_anim = new DoubleAnimation(eveTopLocations[ix], new Duration(TimeSpan.FromSeconds(animationSeconds)));
            eve.BeginAnimation(Canvas.TopProperty, top_move_anim);
        }

        /// <summary>
        /// Makes sure the next generation has a liked parent. If any genotype of the current
        /// population already has LikeFitness, nothing changes. Otherwise the last element whose
        /// object is loaded in the player gets LikeFitness; for example, if elements 1 and 3 are
        /// loaded, element 3 is marked. If none are loaded, nothing is marked. The pool must hold
        /// at least as many elements as the population.
        /// </summary>
        void ensureIndividualSelected() {
            //get the evolution key
            var multikeys = mem.getSingleEvolutionKeys(memKey);
            var evolution = multikeys[0];
            var genotypeList = mem[memKey][evolution].CurrentPopulation;
            EvoCanvasElement like = null;
            for (int i = 0; i < mem[memKey][evolution].CurrentPopulation.Count; i++) {
				var pheno = mem[memKey][evolution][i];
                if(pheno.Fitness == Genotype.LikeFitness)//already someone selected
					return;
                var element = canvasIndividuals[i];
                if (element.LibraryObject.IsLoaded)
                {
                    like = element;
                }
            }
            if (like != null)
                like.LibraryObject.GenotypeFitness = Genotype.LikeFitness;
        }

        /// <summary>
        /// Handles the primary evolve button; it both updates the generation AND expands back the canvas pane.
        /// Ensures that an individual is indeed selected first (this is important because we ask the individual their fitness).
        /// </summary>
        void EvoBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // A failed start has no population to evolve until MIDI Inputs -> Done restarts it.
            if (mem[memKey][mem.getSingleEvolutionKeys(memKey)[0]].AllGenerationHistory.Count == 0)
                return;
            // The like is set before the generation advances, because nextMultiGeneration reads
            // the fitness values.
            ensureIndividualSelected();

            // Playback stops before the population changes, so objects from the old generation do
            // not keep sounding.
            MasterPlaybackManager.SharedPlaybackManager.stopAllSounds();

            mem.nextMultiGeneration(memKey);

            //get the evolution key
            var multikeys = mem.getSingleEvolutionKeys(memKey);
            var evolution = multikeys[0];
            var genotypeList = mem[memKey][evolution].CurrentPopulation;
            //if our library objects are in sync, just update the library
            {
                // Elements are updated in place without a new layout, so this relies on the pool
                // covering the whole new population.
                for (int i = 0; i < mem[memKey][evolution].CurrentPopulation.Count; i++)
                    canvasIndividuals[i].setMultiIndividual(new LibraryObject(mem[memKey][evolution][i].TimelessOutputKey));
            }

            // The first new individual is loaded into the player right away.
            autoSelectFirst(canvasIndividuals[0].LibraryObject);
			
			if (collapsed)
				expandEveElements(focusedElement, followExpandingIndividual: false);
			else
				CanvasScroller.ScrollToTop();
		}

        void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

        }

        void SaveAll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

            // Saves every manager; the null argument is passed as given.
            MaestroManager.SaveAllManagers(null);

        }

        void LoadAll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Runs only when the load dialog reports success; the displays, the player and the
            // instrument binding are then rebuilt from the loaded data in that order.
            if (MaestroManager.LoadManagerDialogue(null)) {
                // Mouse input is briefly ignored after the dialog closes, before the displays are
                // rebuilt.
                VisualHelpers.IgnoreMouseForTime(this);
                flashIndividualDisplays();
                autoSelectFirst(canvasIndividuals[0].LibraryObject);
                CanvasScroller.ScrollToTop();
                setInstrumentEvolution(memKey);
            }
        }

        /// <summary>
        /// Points the instrument selector at the evolution and binds the instrument panel to its
        /// selection.
        /// </summary>
        public void setInstrumentEvolution(int memKey) {
            // Requires setInstrumentSelector to have stored both views; the panel's
            // InstrumentIndex then follows the selector's SelectedIndex.
            instrumentSelView.setEvolution(memKey);
            
            //update the output selector
            if (BindingOperations.IsDataBound(panelInstrumentUpdate, InstrumentPanel.InstrumentIndexProperty)) BindingOperations.ClearBinding(panelInstrumentUpdate, InstrumentPanel.InstrumentIndexProperty);
            var b = new Binding();
            b.Source = instrumentSelView;
            b.Path = new PropertyPath("SelectedIndex");
            panelInstrumentUpdate.SetBinding(InstrumentPanel.InstrumentIndexProperty, b);
        }

        void KeyPopup_Closed(object sender, EventArgs e) {
            keyClose = DateTime.Now;
        }


        void EvolutionPopup_Closed(object sender, EventArgs e) {
            evoClose = DateTime.Now;
        }

        void TestInstrument_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            //stop auto-reopening
            var now = DateTime.Now;
            // A click within 350 ms of the popup closing is treated as the click that closed it.
            // For example, a close at t and a click at t+200 ms do nothing, and the timestamp is
            // reset so the next click opens the popup.
            if ((now - evoClose).TotalMilliseconds < 350) {
                evoClose = DateTime.MinValue;
            }
            else {
                EvolutionSet.setEvolutionKey(memKey);
                EvolutionPopup.IsOpen = true;
            }
        }
        void KeyButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            //stop auto-reopening
            var now = DateTime.Now;
            // Same 350 ms guard as the instrument popup, using the key popup's close time.
            if ((now - keyClose).TotalMilliseconds < 350) {
                keyClose = DateTime.MinValue;
            }
            else {
                // The key selector is given both keys each time, so it always shows the currently
                // bound pair.
                KeySelection.setEvoData(memKey, semKey);
                KeyPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Records which elements were loaded in the player so Cancel can restore them, stops
        /// playback, and swaps the main panel and the canvas scroller out of the dock panel for the
        /// MIDI input panel. The panel starts with the temporary sensor library of the first single
        /// evolution under memKey.
        /// </summary>
        void MidiInputs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            //store the library objects
            previousSelected.Clear();

            // Only elements whose library object is loaded are kept, in pool order.
            if (canvasIndividuals.Any(x => x.LibraryObject.IsLoaded))
                previousSelected = canvasIndividuals.Where(x => x.LibraryObject.IsLoaded).ToList();

            MasterPlaybackManager.SharedPlaybackManager.stopAllSounds();
            MidiInputs.Visibility = System.Windows.Visibility.Visible;

            ParentDockPanel.Children.Remove(MasterPanel);
            ParentDockPanel.Children.Remove(CanvasScroller);

            //start it up
            MidiInputs.startWithLibrary((MaestroManager.SharedDataManager.temporaryEvolutionSensors(
                MasterEvolutionManager.SharedEvolutionManager.FirstSingleEvolutionKey(memKey))).UniqueKey);
        }

        /// <summary>
        /// Hides the MIDI panel and re-adds the two panes only if they are absent, so calling it
        /// twice does not add them twice.
        /// </summary>
        private void closeMidiInputs() {
            MidiInputs.Visibility = System.Windows.Visibility.Collapsed;

            if(!ParentDockPanel.Children.Contains(MasterPanel))
                ParentDockPanel.Children.Add(MasterPanel);

            if(!ParentDockPanel.Children.Contains(CanvasScroller))
                ParentDockPanel.Children.Add(CanvasScroller);
        }

        /// <summary>
        /// Done closes the panel and then restarts the generation from the new inputs. Only on
        /// success are the displays refreshed and the first individual loaded.
        /// </summary>
        void doneMidiHandle(object sender, EventArgs e) {
            closeMidiInputs();
            //physically restart generation; a failed restart keeps what is shown
            if (!MasterEvolutionManager.SharedEvolutionManager.restartMultiGeneration(memKey))
                return;
            
            flashIndividualDisplays();
            autoSelectFirst(canvasIndividuals[0].LibraryObject);
        }

        /// <summary>
        /// Cancel unmutes the base track, restores the panes and reloads the previously loaded
        /// objects: the first by load and the rest by append, keeping their order.
        /// </summary>
        void loseMidiHandle(object sender, EventArgs e) {
            MasterPlaybackManager.SharedPlaybackManager.unmuteBaseTrack();

			closeMidiInputs();

            if (previousSelected.Count != 0) {
                MasterPlaybackManager.SharedPlaybackManager.loadLibraryObject(previousSelected[0].LibraryObject);

                for (int i = 1; i < previousSelected.Count; i++) {
                    MasterPlaybackManager.SharedPlaybackManager.appendLibraryObject(
                        previousSelected[i].LibraryObject);
                }
            }
        }

        /// <summary>
        /// Sends the scroll position as a fraction of the maximum to every pooled element; for
        /// example, a value of 25 with a maximum of 100 gives 0.25.
        /// </summary>
        private void trackScrollbar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e) {
            foreach (EvoCanvasElement eve in canvasIndividuals) {
                eve.moveStartTick(e.NewValue / trackScrollbar.Maximum);
            }
        }

        /// <summary>
        /// Reads the volume from the playback manager, not from the event arguments, before
        /// redrawing.
        /// </summary>
        private static void baseVolumePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = d as MagicEvolutionCanvas;
            if (canvas != null)
                canvas.setVisualVolume(MasterPlaybackManager.SharedPlaybackManager.BaseTrackVolume);
        }

        double maxVol = 3;
        /// <summary>
        /// Clamps the volume to the range 0 to maxVol and sizes the template's Mask rectangle to
        /// cover the unfilled part of the bar. For example, a volume of 1.5 on a 120-wide bar gives
        /// a mask width of (1 - 0.5) × 120 = 60. If the template has not been applied yet, it is
        /// applied and the lookup is repeated.
        /// </summary>
        internal void setVisualVolume(double vol){
            vol = Math.Max(0.0,Math.Min(vol, maxVol));
            var template_part = (Rectangle)VolumeBar.Template.FindName("Mask", VolumeBar);
            if (template_part == null)
            {
                VolumeBar.ApplyTemplate();
                template_part = (Rectangle)VolumeBar.Template.FindName("Mask", VolumeBar);
            }
            template_part.Width = (1-vol / maxVol) * VolumeBar.Width;
        }

        #region vol mouse eventsLeftButtonUp
        /// <summary>
        /// Maps the release point to a volume of maxVol × x / width, so x = 40 on a 120-wide bar
        /// gives 1.0. This value is written to the manager as computed, since only the drawn mask
        /// is clamped. The release also flags the library for reload, drops mouse capture and ends
        /// the drag.
        /// </summary>
        private void VolumeBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e){
            e.Handled = true;
            double vol =  maxVol * e.GetPosition(VolumeBar).X / VolumeBar.Width;
            MasterPlaybackManager.SharedPlaybackManager.BaseTrackVolume = vol;
            MasterPlaybackManager.SharedPlaybackManager.ReloadLibrary = true;
            (sender as UIElement).ReleaseMouseCapture();
            sawDown=false;
        }

        private void VolumeBar_SizeChanged(object sender, SizeChangedEventArgs e){
            e.Handled = true;
            setVisualVolume(MasterPlaybackManager.SharedPlaybackManager.BaseTrackVolume);
        }

        /// <summary>
        /// Volume follows the pointer only between button down and button up; the mouse capture
        /// from button down keeps moves arriving even outside the bar.
        /// </summary>
        private void VolumeBar_MouseMove(object sender, MouseEventArgs e){
            e.Handled = true;
            if (sawDown)
            {
                double vol = maxVol * e.GetPosition(VolumeBar).X / VolumeBar.Width;
                MasterPlaybackManager.SharedPlaybackManager.BaseTrackVolume = vol;
            }
        }

        bool sawDown = false;
        /// <summary>
        /// Starts a volume drag and captures the mouse so the matching button-up reaches this bar.
        /// </summary>
        private void VolumeBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e){
            e.Handled = true;
            sawDown = true;
            (sender as UIElement).CaptureMouse();
        }
        #endregion

        InstrumentSelect instrumentSelView;
        InstrumentPanel panelInstrumentUpdate;
        /// <summary>
        /// Stores the instrument selector and the panel that setInstrumentEvolution binds together.
        /// </summary>
        public void setInstrumentSelector(InstrumentSelect InstrumentSel, InstrumentPanel panelForUpdate) {
            instrumentSelView = InstrumentSel;
            panelInstrumentUpdate = panelForUpdate;
        }

        void NetworkVisaul_Closed(object sender, EventArgs e) {
            
        }
    }
}
