/*
 * Stacks up to MaxItemCount library objects as LibraryDisplayHolder rows on SequenceCanvas and
 * merges them into one combined LibraryObject. Adding an item raises CollectionChanged, whose
 * handler creates any missing holder and re-lays out the rows before updateCombinedOutput reads
 * them by position. Each holder's drag or trim events rebuild the combined object: every item's
 * partials are trimmed by that row's shorten amounts, offset by its tick offset, and then passed
 * to the output inserter. setDataTimeAndOutputObject must run before the first insert, since
 * holders take the time span when created and the result goes to the inserter it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PrinoZa.Sequencing;
using PrinoZa.Playback;
using PrinoZa.Base;
using MaestroLibrary.Sequencing;
using System.Threading;
using System.Collections.Specialized;

namespace NEATVisuals.WPF
{
    /// <summary>
    /// Interaction logic for SequencerControl.xaml
    /// </summary>
    public partial class SequencerControl : UserControl, iLibraryDataInserter, iSelectableObject
    {
        // Static initializers run in textual order, so this stands above the registration that reads it.
        public static double defaultItemHeight = 110;

        public double ItemDisplayHeight
        {
            get { return (double)GetValue(ItemDisplayHeightProperty); }
            set { SetValue(ItemDisplayHeightProperty, value); }
        }

        public static readonly DependencyProperty ItemDisplayHeightProperty =
            DependencyProperty.Register("ItemDisplayHeight", typeof(double), typeof(SequencerControl), new UIPropertyMetadata(defaultItemHeight, ItemHeightPropertyChangedCallback));

        /// <summary>
        /// Any change of row height re-lays out the rows.
        /// </summary>
        private static void ItemHeightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SequencerControl control = d as SequencerControl;
            control.SyncHeightChange();
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(SequencerControl), new UIPropertyMetadata(false));

        private iLibraryDataInserter outputLibraryObject;
        public static bool DrawNoteText = false;
        /// <summary>
        /// Items in insertion order; displayPanelList holds one holder per item at the same index.
        /// </summary>
        ObservableCollection<LibraryObject> libraryDataList = new ObservableCollection<LibraryObject>();

        /// <summary>
        /// Only grows: ensureEnoughDisplays appends holders for new items and nothing here removes
        /// them.
        /// </summary>
        List<LibraryDisplayHolder> displayPanelList = new List<LibraryDisplayHolder>();

        LibraryDisplayHolder combinedOutputDisplay;

        int tempMilliSecondPlayDelay = 500;

        LibraryObject combinedLibraryObject;
        Timer tempPlayTimer;

        /// <summary>
        /// Time span each holder's width represents; copied into each holder when it is created.
        /// </summary>
        double maxMillisecondCount = 0;

        double displayBuffer = 8;

        int maxItems = 25;

        public int MaxItemCount
        {
            get { return maxItems; }
            set { maxItems = value; }
        }

        public SequencerControl()
        {

            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(SequencerControl_SizeChanged);

            libraryDataList.CollectionChanged += new NotifyCollectionChangedEventHandler(libraryDataList_CollectionChanged);

        }

        void SequencerControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            arrangeDisplays();
        }
                
        public void setDataTimeAndOutputObject(double maxTickCount, iLibraryDataInserter addDataObject)
        {
            maxMillisecondCount = maxTickCount;
            outputLibraryObject = addDataObject;
        }

        public void playSequenceObject()
        {
            // combinedLibraryObject is only created by updateCombinedOutput, so this needs at
            // least one successful insert first.
            MasterPlaybackManager.SharedPlaybackManager.playLibraryObject(combinedLibraryObject, 0, combinedLibraryObject.TotalObjectTime);
        }

        public bool insertLibraryData(LibraryObject lObjecto, double startTime = -1, double endTime = -1)
        {
            // A full sequencer refuses the item and reports false; startTime and endTime are not
            // used.
            if (libraryDataList.Count >= MaxItemCount) return false;

            // Add raises CollectionChanged synchronously, and its handler creates this item's
            // holder before updateCombinedOutput indexes displayPanelList.
            libraryDataList.Add(lObjecto);

            updateCombinedOutput();
            return true;
        }

        private void updateCombinedOutput()
        {
            int count = 0;
            combinedLibraryObject = new LibraryObject();
            
            foreach (LibraryDisplayHolder holder in displayPanelList)
            {
                foreach (LPartialObject partObject in libraryDataList[count].Objects)
                {
                    // Keeps only the untrimmed window: a partial at 1000 ms lasting 3000 ms, with
                    // 200 ms left trim and 500 ms right trim, is cloned over 1200 to 3500 ms.
                    var newPartial = partObject.Clone(partObject.PartialOffset + holder.LeftShorten, partObject.PartialOffset + partObject.TotalPartialTime - holder.RightShorten);
                    // Then moves it to where the row sits on the shared timeline.
                    newPartial.PartialOffset += holder.LibraryTickOffset;

                    combinedLibraryObject.Add(newPartial);
                }
                count++;
            }
            // Passes the whole result, with range 0 to maxMillisecondCount, to the inserter set by
            // setDataTimeAndOutputObject.
            outputLibraryObject.insertLibraryData(combinedLibraryObject, 0, maxMillisecondCount);
        }

        private void TimerCallback(Object state)
        {
            NullMethodHandler nullM = new NullMethodHandler(() =>
            {
                MasterPlaybackManager.SharedPlaybackManager.playLibraryObject(combinedLibraryObject, 0, combinedLibraryObject.TotalObjectTime);
            });
            // Timer callbacks run on a thread-pool thread, so playback is queued onto the playback
            // manager's dispatcher.
            MasterPlaybackManager.SharedPlaybackManager.Dispatcher.BeginInvoke(nullM, null);
        }

        public LibraryObject SequencedLibraryObject
        {
            get { return combinedLibraryObject; }
        }

        private void ensureEnoughDisplays()
        {
            int count = displayPanelList.Count;

            // Creates holders only for items beyond the existing count, so each item gets exactly
            // one holder.
            for (int i = count; i < libraryDataList.Count; i++)
            {
                LibraryDisplayHolder newDisplayHolder = new LibraryDisplayHolder(maxMillisecondCount, libraryDataList[i], DrawNoteText);
                newDisplayHolder.OnDrag += new EventHandler(holder_OnDrag);
                newDisplayHolder.OnShorten += new EventHandler(holder_OnShorten);

                // Row width follows the canvas's ActualWidth and height follows ItemDisplayHeight,
                // so resizing rescales holders through their own SizeChanged handlers.
                bindDisplayWidthAndHeight(newDisplayHolder);
                displayPanelList.Add(newDisplayHolder);
            }
        }

        void holder_OnShorten(object sender, EventArgs e)
        {
            updateCombinedOutput();
        }

        void holder_OnDrag(object sender, EventArgs e)
        {
            updateCombinedOutput();
        }

        private void bindDisplayWidthAndHeight(FrameworkElement fe)
        {
            Binding widthBind = new Binding();
            widthBind.Source = SequenceCanvas;
            widthBind.Path = new PropertyPath("ActualWidth");
            widthBind.Mode = BindingMode.OneWay;
            widthBind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            if (BindingOperations.IsDataBound(fe, FrameworkElement.WidthProperty)) BindingOperations.ClearBinding(fe, FrameworkElement.WidthProperty);

            fe.SetBinding(FrameworkElement.WidthProperty, widthBind);

            widthBind = new Binding();
            widthBind.Source = this;
            widthBind.Path = new PropertyPath("ItemDisplayHeight");
            widthBind.Mode = BindingMode.OneWay;
            widthBind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            if (BindingOperations.IsDataBound(fe, FrameworkElement.HeightProperty)) BindingOperations.ClearBinding(fe, FrameworkElement.HeightProperty);

            fe.SetBinding(FrameworkElement.HeightProperty, widthBind);
        }

        public void SyncHeightChange()
        {
            arrangeDisplays();
        }

        void libraryDataList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                  
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                 
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                   
                    break;
                case NotifyCollectionChangedAction.Reset:

                    break;
            }
          

            arrangeDisplays();
        }

        private void arrangeDisplays()
        {

            ensureEnoughDisplays();
            double actHeight = this.ActualHeight;

            // There is no height before layout; SizeChanged calls again later.
            if (actHeight == 0) return;

            // Rows that fit, less one slot: at height 600 with rows of 110 and a buffer of 8, each
            // slot takes 126, 600/126 truncates to 4, and minus 1 gives 3, capped by the item
            // count.
            int count = Math.Min(libraryDataList.Count, (int)(actHeight / (ItemDisplayHeight + (2 * displayBuffer))) - 1);
            // Zero leaves the current rows on the canvas untouched.
            if (count == 0) return;

            double currentHeight = displayBuffer;
            // Clearing before re-adding keeps a holder from being added twice, which WPF rejects
            // for an element that already has a parent.
            wipeSequenceCanvas();

            for (int i = 0; i < count; i++)
            {
                SequenceCanvas.Children.Add(displayPanelList[i]);
                Canvas.SetTop(displayPanelList[i], currentHeight);
                // Height is the bound ItemDisplayHeight, so with the example above the tops run 8,
                // 126, 244.
                currentHeight += displayPanelList[i].Height + displayBuffer;
            }

        }

        private void wipeSequenceCanvas()
        {
            SequenceCanvas.Children.Clear();
            if (combinedOutputDisplay != null)
            {
                SequenceCanvas.Children.Add(combinedOutputDisplay);
                // The combined display, when set, is pinned to the bottom edge rather than stacked
                // with the rows.
                Canvas.SetBottom(combinedOutputDisplay, displayBuffer);
            }
        }
    }
}
