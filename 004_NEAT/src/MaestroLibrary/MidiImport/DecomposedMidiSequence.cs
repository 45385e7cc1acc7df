/*
 * Converts a parsed MIDI sequence into the interval data this library works with, and holds static
 * helpers that rewrite a sequence so that a single tempo applies. The static helpers read every
 * Tempo event in all tracks as one tempo map. They scale each event's ticks by the tempo in force
 * for it, keep only the first Tempo, snap positions to a grid and rebuild delta times. The
 * constructor puts every event on two timelines, fraction of song length and milliseconds. It
 * pairs NoteOns into notes, groups near-simultaneous starts into chords and splits chords into
 * virtual channels by pitch rank. It also registers pitch and rhythm data with the shared
 * managers. The static ChannelCount is shared by every instance, so the order in which sequences
 * are built decides their channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrinoZa;
using PrinoZa.Base;
using IntervalTreeLib;
using MaestroLibrary.MasterManagers;
using PrinoZa.MasterManagers;
using MaestroLibrary.TimelessData;
using Toub.Sound.Midi;
using PrinoZa.Playback;
using MidiLibrary.Helpers;
using PrinoZa.IntervalTrees;
using PrinoZa.Midi;
using MaestroLibrary.Sequencing;

namespace MaestroLibrary.MidiImport
{
  /// <summary>
  /// Built once per source sequence. The constructor does all the decomposition, and the
  /// properties, the indexer and the sound methods then read the dictionaries it filled.
  /// </summary>
  public class DecomposedMidiSequence
{
    /// <summary>
    /// Shared singleton that creates the pitch and rhythm data for each MidiInfo in the
    /// constructor.
    /// </summary>
    MaestroManager mdm = MaestroManager.SharedDataManager;
    /// <summary>
    /// Playable events that are neither NoteOn nor NoteOff, with start and end in milliseconds.
    /// AddNonVoiceEvents reads them back.
    /// </summary>
    List<Interval<AbsoluteMidiEvent, double>> allNonVoiceEvents; 
    /// <summary>
    /// Shared store the constructor uses to turn the keys from mdm back into MidiTimelessData
    /// objects.
    /// </summary>
    MasterDataManager masterData = MasterDataManager.SharedDataManager;
    Dictionary<int, MidiTimelessData> tracksAndData = new Dictionary<int, MidiTimelessData>();
    /// <summary>
    /// Tempo intervals positioned by fraction of song length (0 to 1), with the tempo value
    /// (microseconds per quarter note) as data.
    /// </summary>
    TempoIntervalTree tint;
    /// <summary>
    /// Same tempo map rebuilt in milliseconds, with milliseconds per tick as data. It is built from
    /// tint, so tint must be assigned first.
    /// </summary>
    TempoIntervalTree absTint;
    MidiTimelessDictionary pitchTimelessDictionary = new MidiTimelessDictionary();
    MidiTimelessDictionary rhythmTimelessDictionary = new MidiTimelessDictionary();
    EventIntervalList nonVoiceEventList;
    /// <summary>
    /// The sequence as passed in. MidiSequenceWithChannels clones it, or returns it unchanged when
    /// every MidiInfo or none is chosen.
    /// </summary>
    MidiSequence savedmidiSequence;
    IntList trackList = new IntList();
    /// <summary>
    /// Events of each track by index. adjustCloneSongVolume reads original velocities from here, so
    /// its indices must match the track positions in relevantEvents.
    /// </summary>
    Dictionary<int, List<MidiEvent>> decomposedEvents = new Dictionary<int, List<MidiEvent>>();
    /// <summary>
    /// For each MidiInfo, the indices of its events inside its track. The sound methods use these
    /// indices to mute or rescale those events.
    /// </summary>
    Dictionary<MidiInfo, List<int>> relevantEvents = new Dictionary<MidiInfo, List<int>>();                
    int totalTracks;
    double songLengthInMidiTicks;
    double songLengthInMilliSeconds;
    int division;
    int format;
    byte maxChannelSeen = 0;
    List<string> uniqueSongValues = new List<string>();
    Dictionary<MidiInfo,EventIntervalList> allMidiInfoEvents;
    /// <summary>
    /// Maps a raw MIDI channel to the global channel number ChannelCount held when the channel was
    /// first met.
    /// </summary>
    public Dictionary<int, int> ChannelMapper = new Dictionary<int, int>();      
    LibraryObject wholeSongLibrary;
    /// <summary>
    /// Static, so it keeps counting across every instance built. Each sequence moves it on by at
    /// least one, and it skips 9.
    /// </summary>
    public static int ChannelCount = 0;
    /// <summary>
    /// Start at the opposite extremes so that the first Math.Max and Math.Min in the constructor
    /// replace them.
    /// </summary>
    public double MaxNote = double.MinValue;
    public double MinNote = double.MaxValue;

    /// <summary>
    /// Builds a one-track sequence at division 384: tempo 500000, three middle-C notes, a
    /// zero-delta switch to tempo 250000, then four more. Each NoteOn and NoteOff is 1000 ticks
    /// after the event before it.
    /// </summary>
    private MidiSequence cccTrack()
      {
        MidiSequence ms = new MidiSequence(1, 384);
        MidiTrack mt = new MidiTrack();
        
        mt.Events.Add(new Tempo(0, 500000));
        mt.Events.Add(new NoteOn(0, 0, 60, 100));
        mt.Events.Add(new NoteOff(1000, 0, 60, 100));

        mt.Events.Add(new NoteOn(1000, 0, 60, 100));
        mt.Events.Add(new NoteOff(1000, 0, 60, 100));

        mt.Events.Add(new NoteOn(1000, 0, 60, 100));
        mt.Events.Add(new NoteOff(1000, 0, 60, 100));

        mt.Events.Add(new Tempo(0, 250000));
        mt.Events.Add(new NoteOn(1000, 0, 60, 100));
        mt.Events.Add(new NoteOff(1000, 0, 60, 100));

        mt.Events.Add(new NoteOn(1000, 0, 60, 100));
        mt.Events.Add(new NoteOff(1000, 0, 60, 100));

        mt.Events.Add(new NoteOn(1000, 0, 60, 100));
        mt.Events.Add(new NoteOff(1000, 0, 60, 100));

        mt.Events.Add(new NoteOn(1000, 0, 60, 100));
        mt.Events.Add(new NoteOff(1000, 0, 60, 100));

        mt.Events.Add(new EndOfTrack(0));
        ms.AddTrack(mt);
        return ms;
      }

    /// <summary>
    /// Snaps a position to the nearest multiple of round. For example, 100 with round 31 gives
    /// 100/31 = 3.23, which rounds to 3, and 3 × 31 = 93. Math.Round rounds halves to even, so 46.5
    /// steps go to 46.
    /// </summary>
    public static long roundToNearestInterval(long positionTick, double round)
    {
      return (long)Math.Round(Math.Round(positionTick / round)* round);
    }

    /// <summary>
    /// Gathers every Tempo of every track at its rounded absolute tick and sorts them by tick. The
    /// second half drops Tempos that are superseded at the start.
    /// </summary>
    private static List<Interval<Tempo, long>> midiToSortedTempoEvents(MidiSequence ms)
    {
      List<Interval<Tempo, long>> tempoEvents = new List<Interval<Tempo, long>>();
     
      foreach (MidiTrack mTrack in ms.GetTracks())
      {
        double time = 0.0;
        foreach (MidiEvent me in mTrack.Events)
        {
          time += me.DeltaTime;
          if (me is Tempo)
          {
            tempoEvents.Add(new Interval<Tempo, long>((long)Math.Round(time), (long)Math.Round(time), me as Tempo));
          }
        }
      }
      tempoEvents.Sort((a, b) => a.Start.CompareTo(b.Start));
      // With no Tempo event the song plays at the MIDI default of 500000.
      if (tempoEvents.Count == 0) tempoEvents.Add(new Interval<Tempo, long>(0, 0, new Tempo(0, 500000)));
     
      // cut ends on the last index whose start is at or before tick 0. For starts 0, 0 and 960 it
      // is 1, so only the second tick-0 Tempo and the 960 one survive. With no Tempo at tick 0,
      // cut stays 0 and everything is kept.
      int cut = 0;
      for (int i = 0; i < tempoEvents.Count; i++)
      {
        if (tempoEvents[i].Start <= 0)
        {
          cut = i;
        }
      }
      var newTempo = new List<Interval<Tempo, long>>();
      for (int i = cut; i < tempoEvents.Count; i++)
      {
        newTempo.Add(tempoEvents[i]);
      }
      return newTempo;
    }

    /// <summary>
    /// Turns tick positions into running sums of ticks × tempo value, where each stretch between
    /// two Tempos is weighted by the earlier tempo. An empty input throws, but
    /// midiToSortedTempoEvents never returns an empty list.
    /// </summary>
    private static List<Interval<Tempo, double>> midiToSortedAbsoluteTempoEvents(List<Interval<Tempo, long>> tempoEvents)
    {
      List<Interval<Tempo, double>> absoluteTempoEvents = new List<Interval<Tempo, double>>();

      if (tempoEvents.Count == 0)
      {
        throw new NotImplementedException("Haven't yet added default tempo event in cleansing!");
      }

      if (tempoEvents.Count == 1)
      {
        // A lone Tempo not at tick 0 gets start × value as its position, hence the warning.
        double position = tempoEvents[0].Start * tempoEvents[0].Data.Value;
        if (position != 0.0) Console.Write("Warning! Midi temp start is not zero: " + position);
        absoluteTempoEvents.Add(new Interval<Tempo, double>(position, position, tempoEvents[0].Data));
        return absoluteTempoEvents;
      }
      else
      {
        if (tempoEvents[0].Start != 0) Console.Write("Warning! Midi temp start is not zero: " + tempoEvents[0].Start);
        double lastPos = 0;
        long lastMidiPos = 0;
        // The first position is start × value, which is 0 when the first Tempo sits at tick 0, as
        // the cut in midiToSortedTempoEvents normally ensures.
        long pos = tempoEvents[0].Start * tempoEvents[0].Data.Value;
        absoluteTempoEvents.Add(new Interval<Tempo, double>(pos, pos, tempoEvents[0].Data));
        for (int i = 1; i < tempoEvents.Count; i++)
        {
          lastMidiPos = tempoEvents[i].Start;
          pos = tempoEvents[i - 1].Start;
          // Example: Tempos 500000 at 0, 250000 at 960 and 500000 at 1920 give positions 0, 960 ×
          // 500000 = 480,000,000, and 480,000,000 + 960 × 250000 = 720,000,000.
          var pos2 = lastPos + (lastMidiPos - pos) * tempoEvents[i - 1].Data.Value;
          absoluteTempoEvents.Add(new Interval<Tempo, double>(pos2, pos2, tempoEvents[i].Data));
          lastPos = pos2;
        }      
      }

      absoluteTempoEvents.Sort((a, b) => a.Start.CompareTo(b.Start));

      return absoluteTempoEvents;
    }

    /// <summary>
    /// Places every non-EndOfTrack event of every track at its position in tick × tempo units, then
    /// snaps it to a grid of one eighth of a quarter note at the first tempo. Only the first Tempo
    /// object is kept. tempoEvents and absoluteTempoEvents must be the paired outputs of the two
    /// helpers above.
    /// </summary>
    private static List<Interval<MidiEvent, double>> midiToSortedAbsoluteMidiEvents(MidiSequence ms, List<Interval<Tempo, long>> tempoEvents, List<Interval<Tempo, double>> absoluteTempoEvents)
    {
      if (tempoEvents.Count == 0) throw new NotImplementedException("No default tempo events error!");
        // The Tempo compared by reference at the keep test below. Its value is also the tempo the
        // snapping grid is measured in.
        Tempo tempo = tempoEvents[0].Data;
        int k = 0;
        var currentTempo = absoluteTempoEvents[k];
        k++;
        bool lastTempo = k == absoluteTempoEvents.Count;
        List<Interval<MidiEvent, double>> allForOrdering = new List<Interval<MidiEvent, double>>();
        foreach (MidiTrack mTrack in ms.GetTracks())
        {
          // Each track starts from tick 0, so its tempo cursor starts at the first tempo.
          k = 1;
          currentTempo = absoluteTempoEvents[0];
          lastTempo = k == absoluteTempoEvents.Count;
          double song = 0.0;
          long midiSong = 0;
          foreach (MidiEvent me in mTrack.Events)
          {
            if (!lastTempo)
            {
              // When this delta crosses the next Tempo's tick, it is split. Ticks up to the change
              // are charged at the old rate and the rest at the new one. An event landing exactly
              // on a tempo tick stays at the old rate, and the next delta then adds zero ticks
              // before switching.
              if (midiSong + me.DeltaTime > tempoEvents[k].Start)
              {
                double time = midiSong + me.DeltaTime;
                long timeleft = me.DeltaTime;
                // One delta can cross several Tempos, so the loop keeps splitting until the next
                // Tempo lies beyond the event.
                while (!lastTempo && time > tempoEvents[k].Start)
                {
                  long mtick = tempoEvents[k].Start - midiSong;
                  timeleft -= mtick;
                  midiSong += mtick;
                  song += mtick * currentTempo.Data.Value;
                  k++;
                  lastTempo = k == absoluteTempoEvents.Count;
                  currentTempo = absoluteTempoEvents[k - 1];
                }
                if (timeleft < 0)
                {
                  Console.WriteLine("Error this shouldn't have happened!!!");
                  throw new Exception("calculated more ticks than existed, that's a midi sequence error");
                }
                if (timeleft > 0)
                {
                  midiSong += timeleft;
                  song += timeleft * currentTempo.Data.Value;
                }
              }
              else
              {
                song += me.DeltaTime * currentTempo.Data.Value;
                midiSong += me.DeltaTime;
              }
            }
            else
            {
              song += me.DeltaTime * currentTempo.Data.Value;
              midiSong += me.DeltaTime;
            }
         
            if (me is Tempo)
            {
              if (me == tempo) allForOrdering.Add(new Interval<MidiEvent, double>(song, song, me)); 
              continue; // only the first tempo event is kept, the others have been handled.
            }
            else if (me is EndOfTrack) continue; // end of tracks are handled individually.
            
            // Example: division 480 and first tempo 500000, with an event at 1000 ticks. 1000/480
            // × 8 = 16.67 rounds to 17, so the event moves to 17/8 × 480 = 1020 ticks, a 60-tick
            // grid.
            double tempotics = song / tempo.Value / ms.Division *8.0;
            double rounded = Math.Round(tempotics);
            double newsong = (rounded / 8.0) * ms.Division * tempo.Value;
            allForOrdering.Add(new Interval<MidiEvent, double>(newsong, newsong, me));
          }
        }
        // Ties on position keep the order of collection, which is track by track and then event
        // order within each track.
        Dictionary<Interval<MidiEvent, double>, int> originalOrder = new Dictionary<Interval<MidiEvent, double>, int>();
        for (int kx = 0; kx < allForOrdering.Count; kx++)
          originalOrder.Add(allForOrdering[kx], kx);
        allForOrdering = allForOrdering.OrderBy((x) => x.Start).ThenBy((x) => originalOrder[x]).ToList();
        return allForOrdering;
    }

    /// <summary>
    /// Merges all tracks into a single track. Events are placed with the tempo-aware helpers, and
    /// their positions are turned back into deltas in ticks at the first tempo. Only the first
    /// Tempo event and one final EndOfTrack remain.
    /// </summary>
    public static MidiSequence attemptAbsoluteConversion(MidiSequence ms)
    {
      var tempoEvents = midiToSortedTempoEvents(ms);
      var absTempoEvents = midiToSortedAbsoluteTempoEvents(tempoEvents);
      var absMidiEvents = midiToSortedAbsoluteMidiEvents(ms, tempoEvents, absTempoEvents);

      MidiTrack newtrack = new MidiTrack();
      newtrack.RequireEndOfTrack = true;
      MidiEventCollection mtc = new MidiEventCollection();
      double lastPos = 0;
      double lastPos2 = 0;
      long firstTempo = tempoEvents[0].Data.Value;
      // now we have a bunch of events sorted to the positions
      foreach (Interval<MidiEvent, double> inter in absMidiEvents)
      {
        lastPos = inter.Start;
        if (lastPos - lastPos2 < 0) Console.WriteLine("Wuh woh!");
        MidiEvent mex = inter.Data.Clone();
        // Divides the tick × tempo gap by the first tempo to get ticks. A gap of 1020 × 500000
        // gives 1020.
        mex.DeltaTime = (long)Math.Round((lastPos - lastPos2) / firstTempo);
        mtc.Add(mex);
        lastPos2 = lastPos;
      }
      mtc.Add(new EndOfTrack(0));
      newtrack.Events.Add(mtc);

      MidiSequence nms = new MidiSequence(ms.Format, ms.Division);
      nms.AddTrack(newtrack);
      return nms;
    }

    /// <summary>
    /// Merges all tracks into one track whose ticks are rescaled to the earliest Tempo's value. The
    /// other Tempos are removed. Positions are snapped to multiples of sixtyFourthNote before the
    /// deltas are rebuilt. Format and division are copied from the input.
    /// </summary>
    public static MidiSequence SimpleCleanseMidi(MidiSequence ms)
    {
      List<Interval<int, int>> tempoEventList;
      double lowestTempo = -1.0;
      double positionOfLowestTempo = double.MaxValue;
      tempoEventList = new List<Interval<int, int>>();
      foreach (MidiTrack mTrack in ms.GetTracks())
      {
        double time = 0.0;
        foreach (MidiEvent me in mTrack.Events)
        {
          time += me.DeltaTime;
          if (me is Tempo)
          {
            tempoEventList.Add(new Interval<int, int>((int)Math.Round(time), (int)Math.Round(time), (me as Tempo).Value));
            // Despite its name, lowestTempo ends up holding the value of the earliest Tempo by
            // position. On equal positions, the first one found stays.
            if (lowestTempo == -1.0 || (lowestTempo != -1.0 && time < positionOfLowestTempo))
            {
              lowestTempo = (me as Tempo).Value;
              positionOfLowestTempo = time;
            }
          }
        }
      }
      tempoEventList.Sort((a, b) => a.Start.CompareTo(b.Start));
      // With no Tempo event the song plays at the MIDI default of 500000.
      if (lowestTempo == -1.0)
      {
        lowestTempo = 500000;
        tempoEventList.Add(new Interval<int, int>(0, 0, 500000));
      }

      // For tempo 500000 this is 500000/16000 = 31.25, rounded to 31. Positions here are in tick ×
      // tempo units, so that is the snapping step.
      long sixtyFourthNote = (long)Math.Round(lowestTempo / 16000.0);

      List<Interval<MidiEvent, long>> allEventsForAllTracks = new List<Interval<MidiEvent, long>>();
      foreach (MidiTrack mTrack in ms.GetTracks())
      {
        double time = 0.0;
        // The position is built up span by span, each span scaled by the tempo in force for it.
        double position = 0.0;
        int l = 0;
        var currentTempo = tempoEventList[l];
        l++;        

        foreach (MidiEvent me in mTrack.Events)
        {
          double spanStart = time;
          time += me.DeltaTime;

          // this is a loop that catches us up to the right tempo if we've skipped one
          while (l < tempoEventList.Count && time >= tempoEventList[l].Start)
          {
            // Charges the part of the span before the Tempo's tick at the old tempo, then
            // continues from that tick.
            position += currentTempo.Data * (tempoEventList[l].Start - spanStart);
            spanStart = tempoEventList[l].Start;
            currentTempo = tempoEventList[l];
            l++;
          }
          position += currentTempo.Data * (time - spanStart);
          
          if (me is Tempo)
          {
            // Only the Tempo whose value and position match the earliest one is kept. The position
            // of each dropped Tempo has already been added to position.
            if ((me as Tempo).Value != lowestTempo || time != positionOfLowestTempo) continue;
          }
          else if (me is EndOfTrack) continue;
          MidiEvent clone = me.Clone();
          // Ticks times tempo pass int.MaxValue early (5000 ticks at 500000), so positions are long.
          allEventsForAllTracks.Add(new Interval<MidiEvent, long>((long)Math.Round(position), (long)Math.Round(position), clone));
        }
      }

      MidiTrack newtrack = new MidiTrack();
      newtrack.RequireEndOfTrack = true;
      MidiEventCollection mtc = new MidiEventCollection();

      // Snapping comes before sorting, so events that snap to the same point end up adjacent.
      // Example at tempo 500000: an event at tick 960 sits at 480,000,000. 480,000,000/31 =
      // 15,483,870.97 rounds to 15,483,871, giving 480,000,001. Dividing by 500000 brings it back
      // to tick 960.
      allEventsForAllTracks.ForEach((x) => x.Start = roundToNearestInterval(x.Start, sixtyFourthNote));
      allEventsForAllTracks.Sort((a, b) => a.Start.CompareTo(b.Start));
      double lastPos = 0;
      double lastPos2 = 0;

      foreach (Interval<MidiEvent, long> allev in allEventsForAllTracks)
      {
        double pos = (double)allev.Start;
        double pos2 = lastPos2;
        lastPos = (double)allev.Start;
        // The deltas are differences between sorted snapped positions, so they are never negative.
        // Dividing by the kept tempo turns them back into ticks at that tempo.
        allev.Data.DeltaTime = (long)Math.Round(pos / lowestTempo) - (long)Math.Round(pos2 / lowestTempo);
        mtc.Add(allev.Data);
        lastPos2 = lastPos;
      }
      mtc.Add(new EndOfTrack(0));
      newtrack.Events.Add(mtc);

      MidiSequence nms = new MidiSequence(ms.Format, ms.Division);
      nms.AddTrack(newtrack);
      return nms;
    }


    /// <summary>
    /// Rescales each track in place against the earliest tempo, keeping the tracks separate. Every
    /// track is measured against the tempo map built from all tracks. All Tempos except the
    /// earliest are dropped. Tick positions are then snapped to multiples of sixtyFourthNote and
    /// the deltas rebuilt.
    /// </summary>
    public static MidiSequence RemoveTempoObjects(MidiSequence ms)
    {
      double lowestTempo = -1.0;
      double positionOfLowestTempo = double.MaxValue;
      // Every track follows the one tempo map, wherever its Tempo events stand.
      List<KeyValuePair<double, double>> tempos = new List<KeyValuePair<double, double>>();
      foreach (MidiTrack mTrack in ms.GetTracks())
      {
        double time = 0.0;
        foreach (MidiEvent me in mTrack.Events)
        {
          time += me.DeltaTime;
          if (me is Tempo)
          {
            tempos.Add(new KeyValuePair<double, double>(time, (me as Tempo).Value));
            if (lowestTempo == -1.0 || (lowestTempo != -1.0 && time < positionOfLowestTempo))
            {
              lowestTempo = (me as Tempo).Value;
              positionOfLowestTempo = time;
            }
          }
        }
      }

      tempos = tempos.OrderBy((x) => x.Key).ToList();
      // With no Tempo event the song plays at the MIDI default of 500000.
      if (lowestTempo == -1.0) lowestTempo = 500000;
      // Here positions are plain ticks, so at tempo 500000 events snap to multiples of 31 ticks.
      long sixtyFourthNote = (long)Math.Round(lowestTempo / 16000.0);
      MidiSequence nms = new MidiSequence(ms.Format, ms.Division);
      foreach (MidiTrack mTrack in ms.GetTracks())
      {
        double time = 0.0;
        // mult starts at 1, which treats the stretch before the first Tempo as being at the
        // earliest tempo. scaled is the rescaled position of the current event, and keptScaled is
        // that of the last event kept.
        double mult = 1, scaled = 0.0, keptScaled = 0.0;
        int t = 0;
        List<KeyValuePair<long, MidiEvent>> sorting = new List<KeyValuePair<long, MidiEvent>>();

        MidiEventCollection mex = new MidiEventCollection();
        foreach (MidiEvent me in mTrack.Events)
        {
          double spanStart = time;
          time += me.DeltaTime;
          // Each span of the delta is stretched by the tempo in force for it over the earliest
          // tempo. For example, 250000 after 500000 gives 0.5, which halves the ticks after it.
          for (; t < tempos.Count && tempos[t].Key <= time; t++)
          {
            scaled += mult * (tempos[t].Key - spanStart);
            spanStart = tempos[t].Key;
            mult = tempos[t].Value / lowestTempo;
          }
          // Example: 500000 at tick 0, 250000 at tick 960, and an event at 1920 after one at 0.
          // That gives 960 × 1 + 960 × 0.5 = 1440. The next pass snaps 1440/31 = 46.45 down to 46
          // × 31 = 1426.
          scaled += mult * (time - spanStart);
          if (me is Tempo)
          {
            if ((me as Tempo).Value != lowestTempo || time != positionOfLowestTempo) continue;
          }
          MidiEvent mee = me.Clone();
          // The delta runs from the last kept event, so a dropped Tempo's delta is not lost.
          mee.DeltaTime = (long)Math.Round(scaled) - (long)Math.Round(keptScaled);
          keptScaled = scaled;
          mex.Add(mee);
        }

        time = 0.0;
        foreach (MidiEvent mex2 in mex)
        {
          time += mex2.DeltaTime;
          // Rebuilds each event's absolute rescaled tick from the new deltas so it can be snapped.
          long realtimeDouble = (long)Math.Round(time);
          long nearest16thKeyTime = roundToNearestInterval(realtimeDouble, sixtyFourthNote);
          sorting.Add(new KeyValuePair<long, MidiEvent>(nearest16thKeyTime, mex2));
        }
        time = 0.0;
        
        MidiEventCollection mec = new MidiEventCollection();
        foreach (KeyValuePair<long, MidiEvent> keyedEvent in sorting)
        {
          // New deltas are differences between consecutive snapped positions of this track. Events
          // keep their order, so two events snapping to the same tick get delta 0.
          long deltaTime = keyedEvent.Key - (long)Math.Round(time);
          MidiEvent me2 = keyedEvent.Value;
          me2.DeltaTime = deltaTime;
          mec.Add(me2);
          time = keyedEvent.Key;
        }
        MidiTrack newtrack = new MidiTrack();
        // Each output track keeps its source's end-of-track requirement, and events are only ever
        // copied from the source, never added.
        newtrack.RequireEndOfTrack = mTrack.RequireEndOfTrack;
        newtrack.Events.Add(mec);
        nms.AddTrack(newtrack);
      }
      return nms;
    }
    // now we are going to decompose the midi track into the data structures that maestro will use.
    // first step: split midi track into separate events with deltatime relative to first track event =0
    // process TEMPO events first


    public DecomposedMidiSequence(MidiSequence ms, string sourceName)
    {
      // The rest of the constructor follows one order. It builds tempo trees, walks each track
      // into timed intervals, pairs notes, groups chords, splits virtual channels and registers
      // data. It throws at once if the shared ChannelCount has already reached the player's
      // channel limit.
      division = ms.Division;
      format = ms.Format;
      relevantEvents = new Dictionary<MidiInfo, List<int>>();

      savedmidiSequence = ms;
      // Song length in ticks. invLength turns a tick into a fraction of the song, which is the
      // position unit of tint and normalMidiEventsInSong.
      songLengthInMidiTicks = MidiConstants.GetSongLength(ms);
      
      IntervalTree<AbsoluteMidiEvent, double> normalMidiEventsInSong = new IntervalTree<AbsoluteMidiEvent, double>();
      double invLength = 1.0 / songLengthInMidiTicks;
      if (ChannelCount >= MasterMidiPlayer.MaxChannelCount) throw new Exception("Too many tracks in the library, what are you crazy?");
      Interval<AbsoluteMidiEvent, double> mInt;
      AbsoluteEventTree absoluteMidiEvents = new AbsoluteEventTree();
      double minPosition = 0;

      // tint must exist before GetAbsMidiTempoTree, which reads its MidiDivision.
      tint = GetMidiTempoTree(ms, songLengthInMidiTicks);
      absTint = GetAbsMidiTempoTree(tint);
      int i = 0;
      foreach (MidiTrack midiTrack in ms.GetTracks())
      {
        double time = 0.0;
        double absTime = 0.0;
        double lastAbsTime = -1;
        double lastRelTime = -1;
        
        MidiEvent lastEvt = null;
        int trackEventIndex = 0;
         
        foreach (MidiEvent midiEvent in midiTrack.Events)
        {
          // Events are read through a reflected Channel property. Those without one, such as meta
          // events, take no part in channel mapping.
          var ev = midiEvent.GetType().GetProperty("Channel");
          if (ev != null)
          {
            int channel = (byte)ev.GetValue(midiEvent, null);
            // The first channel of this instance takes ChannelCount's current value. Each further
            // new channel first moves the shared count on, stepping over 9.
            if (ChannelMapper.Count != 0 && !ChannelMapper.ContainsKey(channel))
            {
              ChannelCount++;
              if (ChannelCount == 9) ChannelCount++;
            }
            if (!ChannelMapper.ContainsKey(channel))
            {
              ChannelMapper.Add(channel, ChannelCount);
            }
          }
       

          // The tempo is looked up at the position before this delta, so the whole delta uses the
          // tempo in force at its start. Example: 500000/480/1000 = 1.04166667 ms per tick.
          double multiplier = Math.Round(tint.GetIntervals(time * invLength)[0].Data / ms.Division / 1000.0, 8);
          time += midiEvent.DeltaTime;
          absTime += midiEvent.DeltaTime * multiplier;
          // Rounding to hundredths of a millisecond after each step keeps positions on a fixed
          // 0.01 ms grid.
          absTime = Math.Round(absTime, 2);
          // Each event is added one step late. It needs the next event's time as its interval end,
          // so its interval runs from its own time to the next event's time in the same track.
          if (lastEvt != null)
          {
             AddToAbsoluteEvents(normalMidiEventsInSong, invLength, absoluteMidiEvents, i, time, absTime, lastAbsTime, lastRelTime, lastEvt, trackEventIndex);
          }
          lastEvt = midiEvent;
          lastAbsTime = absTime;
          lastRelTime = time * invLength;
          trackEventIndex++;
        }
        // The track's last event time is the largest on that track. The song's length in
        // milliseconds is the maximum over all tracks.
        minPosition = Math.Max(minPosition, lastAbsTime);
        // The last event has no successor. By now absTime equals lastAbsTime, so its interval has
        // zero length.
        if (lastEvt != null)
        {
          mInt = AddToAbsoluteEvents(normalMidiEventsInSong, invLength, absoluteMidiEvents, i, time, absTime,
                              lastAbsTime, lastRelTime, lastEvt, trackEventIndex);
        }
        i++;
      }
      songLengthInMilliSeconds = minPosition;
      normalMidiEventsInSong.Build();
      absoluteMidiEvents.Build();

      MasterPlaybackManager mpm = MasterPlaybackManager.SharedPlaybackManager;

      allMidiInfoEvents = new Dictionary<MidiInfo,EventIntervalList>();

      var playableEvents =
        absoluteMidiEvents.Intervals.Where((x) => MasterPlaybackManager.isEventPlayable(x.Data.OriginalEvent)).ToList();
      // NoteOn and NoteOff become voices. Every other playable event goes into nonVoiceEventList,
      // which is copied into each MidiInfo's list later.
      var nvEventsOnly = playableEvents.Where((x) => x.Data.OriginalEvent is NoteOff || x.Data.OriginalEvent is NoteOn).ToList();
      allNonVoiceEvents = playableEvents.Where((x) => !(x.Data.OriginalEvent is NoteOff || x.Data.OriginalEvent is NoteOn)).ToList();
      nonVoiceEventList = CreateNonVoiceEventList(allNonVoiceEvents);

      // Two note starts no more than 30 ms apart fall into one chord.
      var chordWindowMs = 30.0;
      // Notes are paired separately for each track and channel combination, and within it for each
      // note number.
      foreach (var group in nvEventsOnly.GroupBy((x) => new { ChannelIndex = x.Data.ChannelIndex, TrackIndex = x.Data.TrackIndex }))
      {
        Console.WriteLine("Voice Group Track: " + group.Key.TrackIndex + " Group Channel: " + group.Key.ChannelIndex);
        var noteGroup = group.GroupBy((x) => (byte)x.Data.OriginalEvent.GetType().GetProperty("Note").GetValue(x.Data.OriginalEvent, null)).ToList();
        IntervalTree<NoteEvent, double> notes = new IntervalTree<NoteEvent, double>();
        Interval<NoteEvent, double> note = null;
        string lastEventType = null;
        foreach (var subnote in noteGroup)
        {
          NoteEvent ne = null;

          var evs = subnote.OrderBy((x) => x.Start).ToList();
          // Each note number needs an even count of NoteOn and NoteOff events, otherwise
          // construction throws.
          if (subnote.Count() % 2 == 1) throw new Exception("Oops, didn't deal with disconnected NoteOn/NoteOff events");
          // Walks the events of one note number in time order. A NoteOff never opens a note, and a
          // NoteOn of velocity 0 is skipped. Any other NoteOn becomes a note that ends at the very
          // next event of that note number.
          for (int j = 0; j < subnote.Count() - 1; j++)
          {
            if (evs[j].Data.OriginalEvent is NoteOff)
            {
              if (lastEventType == "NoteOff")
              {
                if ((ne.FinishEventInterval.Data as NoteOff).Velocity > (evs[j].Data.OriginalEvent as NoteOff).Velocity)
                {
                  ne.FinishEventInterval.Data = evs[j].Data.OriginalEvent;
                  note.End = evs[j].Start;
                }
              }
              continue;
            }
            else
            {
              if (evs[j].Data.OriginalEvent is NoteOn && (evs[j].Data.OriginalEvent as NoteOn).Velocity == 0) continue;
              ne = new NoteEvent()
              {
                IntNote = subnote.Key,
                IntVolume = (evs[j].Data.OriginalEvent as NoteOn).Velocity,
                Volume = (evs[j].Data.OriginalEvent as NoteOn).Velocity / 127.0,
                Note = subnote.Key / 127.0,
                BeginEventInterval = new Interval<MidiEvent, double>(evs[j].Start, evs[j].End, evs[j].Data.OriginalEvent),
                StartTrackIndex = evs[j].Data.TrackEventIndex,
                NoteType = NoteType.Voice,
                DataType = DataType.Midi,
                FinishEventInterval = new Interval<MidiEvent, double>(evs[j + 1].Start, evs[j + 1].End, evs[j + 1].Data.OriginalEvent),
                EndTrackIndex = evs[j + 1].Data.TrackEventIndex
              };
              // The note interval runs from the NoteOn's start to the end of the event that
              // finishes it, both in milliseconds.
              note = new Interval<NoteEvent, double>(evs[j].Start, evs[j + 1].End, ne);
              notes.AddInterval(note);
              lastEventType = evs[j].Data.OriginalEvent.GetType().Name;
            }

          }
        }
        var noteX = notes.Intervals.OrderBy( (x) => x.Start).ToList();
        var notesByStart = new List<List<Interval<NoteEvent, double>>>();
        List<Interval<NoteEvent, double>> chord = null;
        List<Interval<NoteEvent, double>> lastChord = null;
        // Notes with the same exact start form one group. A group within chordWindowMs of
        // lastChord's earliest start is added to that list; otherwise it starts a new one.
        // Contains stops the same list from being added twice.
        foreach (var noteGroup2 in noteX.GroupBy((x) => x.Start).OrderBy( (x) => x.Key))
        {
          if (lastChord == null)
          {
            chord = new List<Interval<NoteEvent, double>>();
            lastChord = chord;
          }
          else
          {
            if (noteGroup2.Key - lastChord.Min((x) => x.Start) > chordWindowMs)
            {
              chord = new List<Interval<NoteEvent, double>>();
            }
            else
            {
              chord = lastChord;
            }
          }
          foreach (var ne in noteGroup2)
          {
            chord.Add(ne);
          }
          if (!notesByStart.Contains(chord)) notesByStart.Add(chord);
        }
        // An empty notesByStart, for example when every NoteOn has velocity 0, makes Max inside
        // BreakChordsIntoVirtualChannels throw.
        var vchannels = BreakChordsIntoVirtualChannels(notesByStart);
        foreach (var vchannel in vchannels.Keys)
        {
          // One MidiInfo per virtual channel. Its channel is the event's raw channel, not the
          // value in ChannelMapper.
          MidiInfo mdi = new MidiInfo(group.Key.TrackIndex, group.Key.ChannelIndex, vchannel, sourceName);
          allMidiInfoEvents.Add(mdi, ConvertNoteEventsToEventList(vchannels[vchannel], nonVoiceEventList));
          MinNote = Math.Min(MinNote, allMidiInfoEvents[mdi].MinNote);
          MaxNote = Math.Max(MaxNote, allMidiInfoEvents[mdi].MaxNote);
        }
      }
      foreach (var mentry in allMidiInfoEvents)
      {
        if (mentry.Key.MidiChannel == 9) continue; // NO PERCUSSION
        // Each MidiInfo gets both a pitch and a rhythm data object. Both are fetched back by key
        // and stored so that the indexer and the key lists can find them.
        int pitchKey = mdm.createPitchMidiData(sourceName, mentry.Key, mentry.Value);
        var pitchObj = (MidiTimelessData)masterData.getDataFromKey(pitchKey);
        int rhythmKey = mdm.createRhythmMidiData(sourceName, mentry.Key, mentry.Value);
        var rhythmObj = (MidiTimelessData)masterData.getDataFromKey(rhythmKey);
      
        pitchTimelessDictionary.Add(mentry.Key, pitchObj);
        rhythmTimelessDictionary.Add(mentry.Key, rhythmObj);
      }
      // The library object spans from 0 to the song length in milliseconds and holds every pitch
      // and rhythm key.
      wholeSongLibrary = new LibraryObject(new IntList(AllTimelessDataKeys), 0, songLengthInMilliSeconds);
      // Moves the shared count past this sequence's channels, again skipping 9, so the next
      // instance starts on a fresh channel.
      ChannelCount++;
      if (ChannelCount == 9) ChannelCount++;
    }

    /// <summary>
    /// Wraps a non-voice event as a NoteEvent that has only a begin interval, keeping its
    /// millisecond times.
    /// </summary>
    private NoteEvent CreateNonVoiceEvent(Interval<AbsoluteMidiEvent, double> nonVoiceEvent)
    {
      return new NoteEvent
      {
        BeginEventInterval = new Interval<MidiEvent, double>(nonVoiceEvent.Start, nonVoiceEvent.End, nonVoiceEvent.Data.OriginalEvent),
        NoteType = NoteType.NonVoice,
      };
    }

    private EventIntervalList CreateNonVoiceEventList(List<Interval<AbsoluteMidiEvent, double>> allNonVoiceEvents)
    {
      EventIntervalList eil = new EventIntervalList();
      foreach (var nvr in allNonVoiceEvents)
      {
        NoteEvent nv = CreateNonVoiceEvent(nvr);
        eil.Add(new Interval<NoteEvent, double>(nv.BeginEventStart, nv.BeginEventEnd, nv));
      }
      return eil;
    }

    /// <summary>
    /// The list starts with every non-voice interval, followed by one interval per note spanning
    /// from its begin start to its finish end.
    /// </summary>
    private EventIntervalList ConvertNoteEventsToEventList(IntervalTree<NoteEvent, double> noteTree, EventIntervalList allNonVoiceEvents)
    {
      EventIntervalList eil = new EventIntervalList();
      eil.AddRange(allNonVoiceEvents.Intervals);
      foreach (var nve in noteTree.Intervals)
      {
        eil.Add(new Interval<NoteEvent, double>(nve.Data.BeginEventStart, nve.Data.FinishEventEnd, nve.Data));
      }
      return eil;
    }

    /// <summary>
    /// Both overloads re-key intervals to the underlying MIDI events, keeping their start and end.
    /// </summary>
    private IntervalTree<MidiEvent, double> ConvertAbsoluteToMidiEvents(IntervalTree<AbsoluteMidiEvent, double> noteTree)
    {
      IntervalTree<MidiEvent, double> eil = new IntervalTree<MidiEvent, double>();
      foreach (var midiInterval in noteTree.Intervals.Select((x) => new Interval<MidiEvent, double>(x.Start, x.End, x.Data.OriginalEvent)))
      {
        eil.AddInterval(midiInterval);
      }
      return eil;
    }

    private IntervalTree<MidiEvent, double> ConvertAbsoluteToMidiEvents(List<Interval<AbsoluteMidiEvent, double>> noteTree)
    {
      IntervalTree<MidiEvent, double> eil = new IntervalTree<MidiEvent, double>();
      foreach (var midiInterval in noteTree.Select((x) => new Interval<MidiEvent, double>(x.Start, x.End, x.Data.OriginalEvent)))
      {
        eil.AddInterval(midiInterval);
      }
      return eil;
    }

    /// <summary>
    /// Finds the entry by a linear scan using the == operator on MidiInfo, not a dictionary lookup,
    /// and returns null when nothing matches.
    /// </summary>
    public EventIntervalList EventsForMidiInfo(MidiInfo minfo)
    {
      if (allMidiInfoEvents.Keys.Any((x) => x == minfo)) return allMidiInfoEvents.First((x) => x.Key == minfo).Value;
      return null;
    }

    private EventIntervalList ConvertNoteEventsToEventList(IntervalTree<NoteEvent, double> noteTree)
    {
      EventIntervalList eil = new EventIntervalList();
      foreach (var nve in noteTree.Intervals)
      {
        eil.Add(new Interval<NoteEvent, double>(nve.Data.BeginEventStart, nve.Data.FinishEventEnd, nve.Data));
      }
      return eil;
    }

    /// <summary>
    /// Combines the given voice intervals with re-wrapped copies of every non-voice interval
    /// through Union.
    /// </summary>
    private List<Interval<MidiEvent, double>> AddNonVoiceEvents(List<Interval<MidiEvent, double>> voiceEvents)
    {
      return voiceEvents.Union(allNonVoiceEvents.Select((x) => new Interval<MidiEvent, double>(x.Start, x.End, x.Data.OriginalEvent))).ToList();
    }

    
    /// <summary>
    /// ENTIRELY STATIC
    /// </summary>
    private List<Interval<MidiEvent, double>> MidiEventsForVirtualChannels(Dictionary<int, IntervalTree<NoteEvent, double>> virtualChannelData, List<int> virtualChannels = null)
    {
      // A null or empty channel list means every virtual channel. A listed channel that is missing
      // makes the dictionary indexer throw KeyNotFoundException.
      var channels = virtualChannels;
      if (channels == null || channels.Count == 0)
        channels = virtualChannelData.Keys.ToList();
      List<Interval<MidiEvent, double>> result = new List<Interval<MidiEvent, double>>();
      foreach (int key in channels)
        result = result.Union(MidiEventsFromIntervalTree(virtualChannelData[key])).ToList();
      return result;
    }
    /// <summary>
    /// ENTIRELY STATIC
    /// </summary>
    private List<Interval<MidiEvent, double>> MidiEventsFromIntervalTree(IntervalTree<NoteEvent, double> noteTree)
    {
      // Each note gives two intervals, one for the event that starts it and one for the event that
      // finishes it.
      return noteTree.Intervals.Select((x) => new Interval<MidiEvent, double>(x.Data.BeginEventStart, x.Data.BeginEventEnd, x.Data.BeginEventInterval.Data)).
        Union(noteTree.Intervals.Select((y) => new Interval<MidiEvent, double>(y.Data.FinishEventStart, y.Data.FinishEventEnd, y.Data.FinishEventInterval.Data))).ToList();
    }

    /// <summary>
    /// ENTIRELY STATIC
    /// </summary>
    public Dictionary<int, IntervalTree<NoteEvent, double>> BreakChordsIntoVirtualChannels(List<List<Interval<NoteEvent, double>>> listOfChords)
    {
      Dictionary<int, IntervalTree<NoteEvent, double>> finalChannels = new Dictionary<int, IntervalTree<NoteEvent, double>>();

      // figure out the maximum amount of chords, to make a uniform virtual channelset.
      var maxChords = listOfChords.Max((x) => x.Count);
      // One tree is created for each position up to the largest chord size, so every chord has a
      // slot for each of its notes.
      int c = 0;
      for (; c < maxChords; c++)
        finalChannels.Add(c, new IntervalTree<NoteEvent, double>());
      for (int t = 0; t < listOfChords.Count; t++)
      {
        // Sorting by note number makes the virtual channel the note's rank from the bottom. Chords
        // [60, 64, 67] and [62] put 60 and 62 on channel 0, 64 on 1 and 67 on 2. This replaces the
        // caller's lists with sorted copies.
        listOfChords[t] = listOfChords[t].OrderBy((x) => x.Data.IntNote).ToList();
        c = 0;
        for (; c < maxChords; c++)
        {
          if (listOfChords[t].Count > c)
            finalChannels[c].AddInterval(listOfChords[t][c]);
        }
      }
      return finalChannels;
    }

    /// <summary>
    /// Records one event on both timelines. It goes into normalMidiEventsInSong by song fraction
    /// and into absoluteMidiEvents by milliseconds, using separate clones, and the millisecond
    /// interval is returned.
    /// </summary>
    IntervalTreeLib.Interval<AbsoluteMidiEvent, double> AddToAbsoluteEvents(IntervalTree<AbsoluteMidiEvent, double> normalMidiEventsInSong, 
      double invLength, AbsoluteEventTree absoluteMidiEvents, int trackIndex, double pos, double absPos, double lastAbsPos, double lastStartPos, MidiEvent lastEvent, int trackEvtIx)
    {
      Interval<AbsoluteMidiEvent, double> mInt;
      var ev = lastEvent.GetType().GetProperty("Channel");
      var lastEventClone = lastEvent.Clone();
      // Events without a Channel property get channel index -1. The value written back to the
      // clone is the one just read from it.
      int cIndex = (ev == null) ? -1 : ((int)(byte)ev.GetValue(lastEventClone, null));
      if (ev != null) ev.SetValue(lastEventClone, (byte)cIndex, null);
      AbsoluteMidiEvent ame = new AbsoluteMidiEvent
      {
        OriginalEvent = lastEventClone,
        TrackIndex = trackIndex,
        ChannelIndex = cIndex,
        TrackEventIndex = trackEvtIx
      };
      normalMidiEventsInSong.AddInterval(new Interval<AbsoluteMidiEvent, double>(lastStartPos, pos * invLength, ame));
      mInt = new Interval<AbsoluteMidiEvent, double>(
             lastAbsPos,
             absPos,
             ame.Clone());
      absoluteMidiEvents.AddInterval(mInt);
      return mInt;
    }

    /// <summary>
    /// Each track's Tempos become intervals by song fraction, each running until the next Tempo in
    /// the same track, and the last running to 1. Example: for a 1920-tick song with 500000 at 0
    /// and 250000 at 960, this gives [0, 0.5] at 500000 and [0.5, 1] at 250000. With no Tempo
    /// anywhere, the whole song is one interval at 500000.
    /// </summary>
    static TempoIntervalTree GetMidiTempoTree(MidiSequence ms, double songLenInMidiTicks)
    {
      TempoIntervalTree tempos = new TempoIntervalTree
      {
        MidiDivision = ms.Division,
        SongLength = songLenInMidiTicks
      };

      foreach (MidiTrack mt in ms.GetTracks())
      {
        double lastTempo = -1.0;
        double lastLastTempo = -1.0;
        bool setOne = false;
        double time = 0.0;
        foreach (MidiEvent me in mt.Events)
        {
          time += me.DeltaTime;
          if (me is Tempo)
          {
            setOne = true;
            if (lastTempo != -1.0)
            {
              tempos.AddInterval(new Interval<double, double>(lastLastTempo, time / songLenInMidiTicks, lastTempo));
            }
            lastLastTempo = time / songLenInMidiTicks;
            lastTempo = (me as Tempo).Value;
          }
        }
        if (setOne) tempos.AddInterval(new Interval<double, double>(lastLastTempo, 1, lastTempo));
      }
      if (tempos.Intervals.Count == 0)
      {
        tempos.AddInterval(new Interval<double, double>(0, 1, 500000));
      }
      return tempos;
    }

    /// <summary>
    /// Lays the tempo intervals end to end in milliseconds. Each interval's width is its tick count
    /// times its milliseconds per tick. Instance method: it reads the field tint and
    /// songLengthInMidiTicks, so it must run after both are set.
    /// </summary>
    TempoIntervalTree GetAbsMidiTempoTree(TempoIntervalTree midiTickTempo)
    {
      TempoIntervalTree tempos = new TempoIntervalTree
      {
        MidiDivision = tint.MidiDivision,
        SongLength = SongLength
      };
      double y = 0;
      double z;
      double lastMicroSec = -1;
      foreach (var interval in midiTickTempo.Intervals.OrderBy((x) => x.Start))
      {
        var microsec = interval.Data / midiTickTempo.MidiDivision / 1000.0;
        // Example at division 480: 960 ticks at 500000 is 960 × 1.0416667 = 1000 ms, giving [0,
        // 1000]. Then 960 ticks at 250000 is 500 ms, giving [1000, 1500].
        z = Math.Round((interval.End - interval.Start) * songLengthInMidiTicks) * microsec;
        if (z > 0)
        {
          // Zero-width intervals are dropped. A run with the same rate as the one before it just
          // extends the previous interval's end instead of adding a new one.
          if (lastMicroSec == microsec)
          {
            tempos.Intervals[tempos.Intervals.Count - 1].End = tempos.Intervals[tempos.Intervals.Count - 1].End + z;
          }
          else
          {
            Interval<double, double> x = new Interval<double, double>(y, y + z, microsec);
            tempos.AddInterval(x);
          }
          lastMicroSec = microsec;
          y = y + z;
        }
      }
      return tempos;
    }
    
    #region SOUND
    /// <summary>
    /// Returns a copy of the saved sequence in which the events of MidiInfos not listed in mInfo
    /// have velocity 0 and the listed ones are scaled by volumeModifier. When every MidiInfo or
    /// none is listed, the saved sequence itself is returned with no volume change.
    /// </summary>
    public MidiSequence MidiSequenceWithChannels(List<MidiInfo> mInfo, double volumeModifier)
    {
      if (mInfo.Count == this.AllMidiInfo.Count || mInfo.Count == 0) return savedmidiSequence;

      // Events are cloned one by one, so zeroing velocities does not touch savedmidiSequence.
      MidiSequence toReturn = new MidiSequence(1, savedmidiSequence.Division);
      var ms = savedmidiSequence;
      MidiTrack[] newtrackArr = new MidiTrack[savedmidiSequence.GetTracks().Length];
      int cnt = 0;
      foreach (MidiTrack mtA in ms.GetTracks())
      {
        MidiTrack mtB = new MidiTrack();
        foreach (MidiEvent mevA in mtA.Events)
          mtB.Events.Add(mevA.Clone());

        toReturn.AddTrack(mtB);
        newtrackArr[cnt++] = mtB;
      }

      Func<KeyValuePair<MidiInfo, List<int>>, bool> kvpredicate;
      // A MidiInfo counts as chosen when track, channel and virtual channel match. The source name
      // is not compared.
      foreach (var mi in AllMidiInfo.Where((x) => !mInfo.Any((y) => x.MidiTrack == y.MidiTrack && x.MidiChannel == y.MidiChannel && x.VirtualChannel == y.VirtualChannel)))
      {
        kvpredicate = (x) => x.Key == mi;
        foreach (var indices in relevantEvents.Where(kvpredicate))
        {
          foreach (int mEventIndex in indices.Value)
          {
            // The indices refer to positions in the cloned track, which matches the original track
            // because every event was copied in order.
            var actualEvent = newtrackArr[mi.MidiTrack].Events[mEventIndex];
            if (actualEvent is NoteOn)
            {
              (actualEvent as NoteOn).Velocity = (byte)0;
            }
            else if (actualEvent is NoteOff)
            {
              (actualEvent as NoteOff).Velocity = (byte)0;
            }
          }
        }
      }

      adjustCloneSongVolume(mInfo, toReturn, volumeModifier);
      return toReturn;
    }



    /// <summary>
    /// Rounds and clamps to the 0 to 127 MIDI velocity range. For example, 1.5 × 100 = 150 gives
    /// 127, and 0.5 × 3 = 1.5 gives 2.
    /// </summary>
    public byte clampMidi(double vol)
    {
      return ((byte)Math.Max(0, Math.Min(127, Math.Round(vol))));
    }

    /// <summary>
    /// Sets each listed event's velocity to volume × its velocity in decomposedEvents. Scaling from
    /// the stored events rather than the clone means repeated calls never compound.
    /// </summary>
    public void adjustCloneSongVolume(List<MidiInfo> tracksToAdjust, MidiSequence ms, double volume)
    {
      MidiTrack[] newtrackArr = ms.GetTracks();
      Func<KeyValuePair<MidiInfo, List<int>>, bool> kvpredicate;
      foreach (var mi in tracksToAdjust)
      {
        kvpredicate = (x) => x.Key == mi;
        foreach (var indices in relevantEvents.Where(kvpredicate))
        {
          foreach (int mEventIndex in indices.Value)
          {
            var altered = newtrackArr[mi.MidiTrack].Events[mEventIndex];
            var actualEvent = decomposedEvents[mi.MidiTrack][mEventIndex];
            if (altered is NoteOn)
            {
              (altered as NoteOn).Velocity = clampMidi(volume * (actualEvent as NoteOn).Velocity);
            }
            else if (altered is NoteOff)
            {
              (altered as NoteOff).Velocity = clampMidi(volume * (actualEvent as NoteOff).Velocity);
            }
          }
        }
      }
    }


    #endregion

    #region CONVERSION
    #endregion

    #region PROPERTIES

    /// <summary>
    /// Length in milliseconds, taken from the latest last-event time of any track.
    /// </summary>
    public double SongLength
    {
      get
      {
        return this.songLengthInMilliSeconds;
      }
    }

    public int Division
    {
      get
      {
        return division;
      }
    }

    public int Format
    {
      get
      {
        return format;
      }
    }


    public int TotalTracks
    {
      get
      {
        return totalTracks;
      }
    }
    public List<string> UniqueSongInputs
    {
      get
      {
        return uniqueSongValues;
      }
    }

    #endregion

 
    /// <summary>
    /// The MidiInfo list comes from the pitch dictionary. Channel-9 entries are never added to it,
    /// so they are not listed here.
    /// </summary>
    public List<MidiInfo> AllMidiInfo
    {
      get
      {
        return pitchTimelessDictionary.AllMidiInfo;
      }
    }

    public IntList TrackIntList
    {
      get
      {
        return trackList;
      }
    }

    /// <summary>
    /// A track index with no entry makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public List<MidiEvent> EventsInTrack(int trackCount)
    {
      return decomposedEvents[trackCount];
    }

    public Dictionary<int, List<MidiEvent>> TracksAndMidiEvents
    {
      get
      {
        return decomposedEvents;
      }
    }
    public byte MaxChannel
    {
      get
      {
        return maxChannelSeen;
      }
    }
    #region virtual channels

    public int TotalVirtualTracks(int track, byte channel)
    {
      return pitchTimelessDictionary.VirtualCount(track, channel);
    }


    /// <summary>
    /// Any value other than Pitch selects the rhythm dictionary.
    /// </summary>
    public MidiTimelessData this[GenotypeNetworkType gnt, int t, int c, int vc]
    {
      get
      {
        if (gnt == GenotypeNetworkType.Pitch) return this.pitchTimelessDictionary[t, c, vc];
        return this.rhythmTimelessDictionary[t, c, vc];
      }
    }
    #endregion
    public List<int> AllPitchTimelessDataKeys
    {
      get
      {
        return pitchTimelessDictionary.UniqueTimelessKeys;
      }
    }

    public List<int> AllRythmTimelessDataKeys
    {
      get
      {
        return rhythmTimelessDictionary.UniqueTimelessKeys;
      }
    }

    /// <summary>
    /// Builds a new list on each call, holding pitch keys then rhythm keys, with duplicates removed
    /// by Union.
    /// </summary>
    public IList<int> AllTimelessDataKeys
    {
      get {
        return AllPitchTimelessDataKeys.Union(AllRythmTimelessDataKeys).ToList();
      }
    }

    /// <summary>
    /// Rebuilds one track's notes for each channel. It clones every event into reconstructedTrack,
    /// adds the track's tempo spans to tit and pairs notes. It then merges starts less than 6 ticks
    /// apart into chords, inserts silent entries into gaps, and reports each channel's largest
    /// chord size.
    /// </summary>
    private Dictionary<byte, List<EventInfo>> listChannelAndEvents(TempoIntervalTree tit, MidiTrack midi, double songLength, long maxSilenceDuration, out List<MidiEvent> reconstructedTrack, out Dictionary<byte, int> maximumVirtualCount)
    {
      reconstructedTrack = new List<MidiEvent>();

      Dictionary<byte, List<EventInfo>> result = new Dictionary<byte, List<EventInfo>>();
      List<EventInfo> eventsInChannel;

      Dictionary<byte, Dictionary<byte, EventInfo>> openNotes = new Dictionary<byte, Dictionary<byte, EventInfo>>();
      Dictionary<byte, EventInfo> openChannels;

      long time = 0;
      int current = 0;
      Dictionary<byte, SortedDictionary<float, EventInfo>> sorts = new Dictionary<byte, SortedDictionary<float, EventInfo>>();
      maximumVirtualCount = new Dictionary<byte, int>();
      double lastTempo = -1.0;
      double lastLastTempo = -1.0;
      bool setOne = false;
      foreach (MidiEvent me in midi.Events)
      {
        // Every event is cloned and appended in order, so the index current matches the event's
        // position in reconstructedTrack.
        MidiEvent cloned = me.Clone();
        time += me.DeltaTime;
        #region
        if (me is NoteVoiceMidiEvent)
        {
          NoteVoiceMidiEvent nvme = (NoteVoiceMidiEvent)me;
          if (!sorts.ContainsKey(nvme.Channel))
          {
            sorts.Add(nvme.Channel, new SortedDictionary<float, EventInfo>());
            openNotes.Add(nvme.Channel, new Dictionary<byte, EventInfo>());
            result.Add(nvme.Channel, new List<EventInfo>());

            //ABOVE INITIAL CONSTRUCTOR
          }
          eventsInChannel = result[nvme.Channel];
          openChannels = openNotes[nvme.Channel];

          #region WoodenBow
          if (nvme is NoteOn)
          {
            NoteOn on = (NoteOn)nvme;
            // A new NoteOn on a note that is still open first closes the open one at this tick,
            // adding this event to its captured events.
            if (openChannels.ContainsKey(nvme.Note))
            {
              openChannels[nvme.Note].CapturedEvents[nvme.Note].Add(new KeyValuePair<int, MidiEvent>(current, me));
              openChannels[nvme.Note].Duration = time - openChannels[nvme.Note].Start;
              eventsInChannel.Add(openChannels[nvme.Note]);
              openChannels.Remove(nvme.Note);
              //ABOVE REMOVE OPEN NOTE
            }
            // A NoteOn with velocity 0 only closes a note and never opens one.
            if (on.Velocity != 0)
            {
              EventInfo ei = new EventInfo();
              ei.Channel = on.Channel;
              ei.Duration = 0;
              ei.Start = time;
              ei.Note = on.Note;
              ei.Velocity = on.Velocity;
              if (!ei.CapturedEvents.ContainsKey(on.Note))
                ei.CapturedEvents.Add(on.Note, new List<KeyValuePair<int, MidiEvent>>());
              ei.CapturedEvents[on.Note].Add(new KeyValuePair<int, MidiEvent>(current, me));
              openChannels[nvme.Note] = ei;
              //ABOVE ADDED NEW "OPEN" NOTE
            }
          }
          else if (nvme is NoteOff)
          {
            // A NoteOff with no matching open note is ignored.
            if (openChannels.ContainsKey(nvme.Note))
            {
              openChannels[nvme.Note].CapturedEvents[nvme.Note].Add(new KeyValuePair<int, MidiEvent>(current, me));
              openChannels[nvme.Note].Duration = time - openChannels[nvme.Note].Start;
              eventsInChannel.Add(openChannels[nvme.Note]);
              openChannels.Remove(nvme.Note);
              //ABOVE REMOVED "OPEN" NOTE
            }
          }
          #endregion
        }
        #endregion
        #region 
        if (me is Tempo)
        {
          setOne = true;
          // Each Tempo closes the span of the one before it and opens its own.
          if (lastTempo != -1.0)
            tit.AddInterval(new Interval<double, double>(lastLastTempo, time / songLength, lastTempo));
          lastTempo = (me as Tempo).Value;
          lastLastTempo = time / songLength;
        }
        #endregion

        reconstructedTrack.Add(cloned);
        current++;
      }

      // The last Tempo's span lasts to the end.
      if (setOne) tit.AddInterval(new Interval<double, double>(lastLastTempo, 1, lastTempo));

      Dictionary<byte, List<EventInfo>> actualResult = new Dictionary<byte, List<EventInfo>>();

      foreach (byte i in result.Keys)
      {
        eventsInChannel = result[i];
        var channelSorts = sorts[i];
        if (!maximumVirtualCount.ContainsKey(i)) maximumVirtualCount.Add(i, 0);
        eventsInChannel.Sort(new EventInfoComparer());
        List<EventInfo> newChannel = new List<EventInfo>();

        // lastLastReal starts far below any tick, so the first note can never merge into a chord.
        double lastLastReal = Int64.MinValue;
        double secondShortestChord = 6;
        int modifier = 0;
        double smallestOffset = Int64.MaxValue;
        EventInfo lastChord = null;
        EventInfo lastLastChord = null;
        long LastStart = 0;
        // lastChord is the last real entry added to newChannel, because silent entries are always
        // inserted before the new event that follows them.
        for (int a = 0; a < eventsInChannel.Count; a++)
        {
          if (eventsInChannel[a].Start - lastLastReal < smallestOffset) smallestOffset = eventsInChannel[a].Start - lastLastReal;
          if (modifier != 0) {
            lastChord = newChannel[modifier - 1];
            maximumVirtualCount[i] = Math.Max(maximumVirtualCount[i], lastChord.Chord.Count);
            LastStart = (lastChord.Start + lastChord.Duration);
          }
          if (modifier > 1)
          {
            lastLastChord = newChannel[modifier - 2];
          }
          // secondShortestChord is reset to 6 after each new chord, so this test merges a note
          // into lastChord when it starts less than 6 ticks after the previous note. The chord
          // then lasts as long as its longest note.
          if (eventsInChannel[a].Start - lastLastReal < secondShortestChord)
          {
            lastChord.Chord.addNote(eventsInChannel[a].Note, eventsInChannel[a].Duration);
            maximumVirtualCount[i] = Math.Max(maximumVirtualCount[i], lastChord.Chord.Count);
            if (!lastChord.CapturedEvents.ContainsKey(eventsInChannel[a].Note))
            {
              lastChord.CapturedEvents.Add(eventsInChannel[a].Note, new List<KeyValuePair<int, MidiEvent>>());
            }
            lastChord.CapturedEvents[eventsInChannel[a].Note].AddRange(eventsInChannel[a].CapturedEvents[eventsInChannel[a].Note]);
            lastChord.Duration = Math.Max(lastChord.Duration, eventsInChannel[a].Duration);
          }
          else
          {
            /* COMBINED CHORD STUFF AND NEW EVENT FORM */
            eventsInChannel[a].Chord = new ChordInfo();
            eventsInChannel[a].Chord.addNote(eventsInChannel[a].Note, eventsInChannel[a].Duration);
            

            // A chord is only ordered into virtual channels once the next chord begins, using the
            // chord before it as reference.
            if (modifier > 0 && lastChord.Chord.Count > 1)
            {
              lastChord.Chord.SortVirtualChannels(lastLastChord == null ? null : lastLastChord.Chord);
            }

            secondShortestChord = Math.Min(secondShortestChord, eventsInChannel[a].Start - lastLastReal);

            // LastStart is the end of the previous chord's longest note. A gap after it is filled
            // with silence.
            if (modifier != 0 && eventsInChannel[a].Start - LastStart > 0)
            {
              var durs = lastChord.Chord.UniqueDurations;
              foreach (var durGroup in durs)
              {
                // One silent entry is added for each distinct duration in the previous chord, from
                // that note's end to the next start, capped at maxSilenceDuration. Example:
                // durations 240 and 480 from tick 0, next chord at 960, cap 10000: silences at 240
                // lasting 720 and at 480 lasting 480.
                long startPoint = lastChord.Start + durGroup.Key;
                var silent = MidiConstants.SilentChordEventInformation(startPoint,Math.Min(eventsInChannel[a].Start - startPoint, maxSilenceDuration),
                  lastChord.Velocity, durGroup.Value);
                modifier++;
                newChannel.Add(silent);
              }
            }
            modifier++;
            newChannel.Add(eventsInChannel[a]);
            
            secondShortestChord = 6;
          }
          lastLastReal = eventsInChannel[a].Start;
        }
        eventsInChannel = newChannel;
        actualResult.Add(i, newChannel);

        foreach (EventInfo master in eventsInChannel)
        {
          // Entries are also recorded in this channel's sorted map, keyed by start as a fraction
          // of song length. A clashing key gets a second, shifted key.
          var onTime = master.Start / (float)songLength;
          if (!channelSorts.ContainsKey(onTime))
            channelSorts.Add(onTime, master);
          else
            channelSorts.Add(master.Start + 1.0f / (float)songLength, master);
        }
      }
      return actualResult;
    }
    #region TIMING & TIMELESS EVENTS


    public TempoIntervalTree AbsMidiTempoIntervals
    {
      get
      {
        return absTint;
      }
    }

    public LibraryObject FullMidiLibraryObject
    {
      get {
        return wholeSongLibrary;
      }
    }

    /// <summary>
    /// Adds two keys per MidiInfo, pitch first and then rhythm, so the list is twice as long as the
    /// input.
    /// </summary>
    public IntList KeysForMidiInfo(List<MidiInfo> hardCodedTracks)
    {
      IntList il = new IntList();
      foreach (var ki in hardCodedTracks)
      {
        il.Add(this[GenotypeNetworkType.Pitch, ki.MidiTrack, ki.MidiChannel, ki.VirtualChannel].UniqueKey);
        il.Add(this[GenotypeNetworkType.Rhythm, ki.MidiTrack, ki.MidiChannel, ki.VirtualChannel].UniqueKey);
      }

      return il;
    }


    #endregion
  }
}
