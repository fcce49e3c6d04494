/*
 * Turns a System.Drawing image into COM-facing objects: an IPictureDisp built by ImagePictureDisp,
 * or a PNG encoding of the image exposed through the COM IStream interface. ToPictureStream saves
 * the PNG into a memory stream, rewinds it and hands it to ImageStreamWrapper. The wrapper then
 * forwards reads, writes, seeks, sizing and stat queries to that .NET stream. Region locking and
 * revert throw NotSupportedException.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using stdole;
using StreamAdapters;

namespace AbstractNorlaniaAddIn
{
    public static class ImageExtensions
    {
        /// <summary>
        /// The image object is passed to ImagePictureDisp as it is; no encoding happens here.
        /// </summary>
        public static IPictureDisp ToPictureDisp(this Image image)
        {
            return new ImagePictureDisp(image);
        }
        
        public static IStream ToPictureStream(this Image image)
        {
            MemoryStream ms = new MemoryStream();
            // The image is always stored as PNG, whatever format it was loaded from.
            image.Save(ms, ImageFormat.Png);
            // Saving leaves the position at the end; a reader starts at the first byte.
            ms.Position = 0;
            
            // The memory stream is not disposed here, because the returned wrapper keeps reading
            // from it after this method returns.
            return new ImageStreamWrapper(ms);
        }
    }
}

namespace StreamAdapters
{
    /// <summary>
    /// Adapts a .NET Stream to IStream by mapping COM out pointers onto Marshal writes. Any out
    /// pointer may be IntPtr.Zero when the caller does not want that value, so each write is
    /// guarded.
    /// </summary>
    internal class ImageStreamWrapper : IStream
    {
        private readonly Stream _underlyingStream;
    
        public ImageStreamWrapper(Stream stream)
        {
            _underlyingStream = stream;
        }

        public void Clone(out IStream ppstm)
        {
           // The clone wraps the same stream object, so reading or seeking through either one
           // moves a single shared position.
           ppstm =  new ImageStreamWrapper(_underlyingStream);
        }

        public void Commit(int grfCommitFlags)
        {
            _underlyingStream.Flush();
        }

        public void CopyTo(IStream pstm, long cb, System.IntPtr pcbRead, System.IntPtr pcbWritten)
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new System.NotSupportedException();
        }

        public void Read(byte[] pv, int cb, System.IntPtr pcbRead)
        {
            // Fills pv from index 0 with up to cb bytes; at the end of the stream this reads 0 and
            // reports 0.
            int bytesRead = _underlyingStream.Read(pv, 0, cb);
            if (pcbRead != System.IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.WriteInt32(pcbRead, bytesRead);
            }
        }

        public void Revert()
        {
            throw new System.NotSupportedException();
        }

        public void Seek(long dlibMove, int dwOrigin, System.IntPtr plibNewPosition)
        {
            long newPosition = 0;
            if (plibNewPosition != System.IntPtr.Zero)
            {
                // The current position is written before anything else, so an unknown origin or an
                // out-of-range target still reports the unchanged position.
                System.Runtime.InteropServices.Marshal.WriteInt64(plibNewPosition, _underlyingStream.Position);
            }
            // Relies on COM's seek origins 0, 1 and 2 lining up with SeekOrigin.Begin, Current and
            // End. Example: a dlibMove of -4 from End on a 100-byte stream gives 96.
            switch(dwOrigin)
            {
                case (int)SeekOrigin.Begin:
                    newPosition = dlibMove;
                    break;
                case (int)SeekOrigin.Current:
                    newPosition = _underlyingStream.Position + dlibMove;
                    break;
                case (int)SeekOrigin.End:
                    newPosition = _underlyingStream.Length + dlibMove;
                    break;
                default:
                    return;
            }
            // A target outside 0 to Length leaves the position where it was.
            if(newPosition >= 0 && newPosition <= _underlyingStream.Length) 
            {
                _underlyingStream.Position = newPosition;
                if (plibNewPosition != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.WriteInt64(plibNewPosition, _underlyingStream.Position);
                }
            }
        }

        public void SetSize(long value)
        {
            _underlyingStream.SetLength(value);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
           pstatstg = new STATSTG();
           pstatstg.cbSize = _underlyingStream.Length;
           // Bit 1 is STATFLAG_NONAME, so the name is left unset; only the size and the name are
           // ever filled in.
           if((grfStatFlag & 1) == 1)
               return;
           
           pstatstg.pwcsName = _underlyingStream.ToString();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new System.NotSupportedException();
        }

        public void Write(byte[] pv, int cb, System.IntPtr pcbWritten)
        {
            if (pcbWritten != System.IntPtr.Zero)
            {
                // Zero is reported first, so a caller still sees no bytes written if the
                // underlying Write throws.
                System.Runtime.InteropServices.Marshal.WriteInt32(pcbWritten, 0);
            }
            _underlyingStream.Write(pv, 0, cb);
            if (pcbWritten != System.IntPtr.Zero)
            {
                // On success the full cb is reported, since Stream.Write writes everything or
                // throws.
                System.Runtime.InteropServices.Marshal.WriteInt32(pcbWritten, cb);
            }
        }
    }
}
