/*
 * Shared enums for the kind of data, network and note, plus iKeyObject for objects with a settable
 * integer key.
 */
namespace PrinoZa {
    public enum DataType {
        Bias = 0,
        Conductor = 1,
        Midi = 2,
        Genetic = 3
    }

    public enum GenotypeNetworkType {
        Pitch = 1,
        Rhythm = 2
    }

    public enum NoteType {
        NonVoice = 0,
        Voice = 1,
        Silence = 2
    }

    public interface iKeyObject {
        int UniqueKey {
            get;
            set;
        }
    }
}
