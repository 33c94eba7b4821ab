/*
 * Defines the contract every binary message class meets: an ID and a name, a byte length, saving
 * to and loading from binary streams, and a flag that decides whether the ID tag is written and
 * read.
 */
using System.IO;

namespace CaldaNix.Internal.XDR
{
    public abstract class IMessage
    {
        //=====================================================
        // Public Methods
        //=====================================================
        public abstract int    GetID();
        public abstract string GetName();
        public abstract int    GetLength();
        public abstract void   Save( BinaryWriter Stream );
        public abstract void   Load( BinaryReader Stream );
        public abstract void   SetSubMessageFlag( bool bSubMsgFlag );
        public abstract bool   GetSubMessageFlag();
    }
}
