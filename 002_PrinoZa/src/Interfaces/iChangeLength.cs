/*
 * Lets an object rescale song length by a ratio and return an int.
 */
using System.Xml.Serialization;

namespace PrinoZa.Interfaces {
    public interface iChangeLength {
        int changeSongLength(double multiplicationRatio);
    }
}
