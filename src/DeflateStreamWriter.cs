/*
 * A write-only stream that compresses data through a CompressionLevelOption sink and writes the
 * result to a base stream. Write gives bytes to the sink, then FlushSink drains its output through
 * one reusable buffer until the sink wants more input. Each chunk is encrypted in place first when
 * a derived class has called InitializeEncryptor. Flush asks the sink for a partial flush. Close
 * runs FlushInternal, which drains until the sink reports it is finished, and then closes the base
 * stream unless closeBaseStream was cleared. Reading, seeking and async writes throw
 * NotSupportedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;

	internal class DeflateStreamWriter : Stream 
	{
		#region Constructor
        /// <summary>
        /// 0x200 is 512, the same buffer size the two-argument overload uses. The buffer size only
        /// limits how many compressed bytes go to the base stream per write.
        /// </summary>
        internal DeflateStreamWriter(Stream stream)
            : this(stream, new CompressionLevelOption(), 0x200)
        {
        }

        internal DeflateStreamWriter(Stream stream, CompressionLevelOption deflateTransform)
            : this(stream, deflateTransform, 512)
        {
        }

        /// <summary>
        /// Defaults to true, so Close also closes the base stream unless SetCloseBaseStream(false)
        /// is called before it.
        /// </summary>
        private bool closeBaseStream = true;
        /// <summary>
        /// The arguments are checked in order: stream, writability, sink, then buffer size. No
        /// field is set until every check passes.
        /// </summary>
        internal DeflateStreamWriter(Stream stream, CompressionLevelOption deflateTransform, int bufferSize)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(StringResources.LookupString(1782663153));
            }
            if (!stream.CanWrite)
            {
                throw new ArgumentException(StringResources.LookupString(1782663142), StringResources.LookupString(1782663153));
            }
            if (deflateTransform == null)
            {
                throw new ArgumentNullException(StringResources.LookupString(1782663107));
            }
            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException(StringResources.LookupString(1782701371));
            }
            baseStream = stream;
            buffer = new byte[bufferSize];
            sink = deflateTransform;
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Called by Close. After RequestFullFlush, the sink is pumped until IsFinished, and each
        /// chunk is encrypted before it is written. A zero-length chunk before the sink finishes
        /// ends the loop and raises DecoderException, so incomplete final output is reported and
        /// not silently cut short. The encryptor is disposed here, so Close's own disposal finds
        /// null.
        /// </summary>
        internal virtual void FlushInternal()
        {
			sink.RequestFullFlush();
			while (!sink.IsFinished())
			{
				int available = sink.DeflateInto(buffer, 0, buffer.Length);
				if (available <= 0)
				{
					break;
				}
				if (encryptor != null)
				{
					TransformBuffer(buffer, 0, available);
				}
				baseStream.Write(buffer, 0, available);
			}
			if (!sink.IsFinished())
			{
				throw new DecoderException(StringResources.LookupString(1782662960));
			}
			baseStream.Flush();
			if (encryptor != null)
			{
				encryptor.Dispose();
				encryptor = null;
			}
        }

        internal bool GetCloseBaseStream()
        {
            return closeBaseStream;
        }

        internal void SetCloseBaseStream(bool value)
        {
            closeBaseStream = value;
        }

        internal bool IsBaseSeekable()
        {
            return baseStream.CanSeek;
        }

        internal string GetLabel()
        {
            return label;
        }

        /// <summary>
        /// An empty string is stored as null, so GetLabel returns either null or a non-empty
        /// string.
        /// </summary>
        internal void SetLabel(string value)
        {
			if (value != null && value.Length == 0)
			{
				label = null;
			}
			else
			{
				label = value;
			}
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Encrypts the first count bytes of buffer in place. Both callers pass offset 0 and the
        /// chunk length returned by DeflateInto.
        /// </summary>
        protected void TransformBuffer(byte[] buffer, int offset, int count)
        {
			encryptor.TransformBlock(buffer, 0, count, buffer, 0);
        }

        /// <summary>
        /// The key text is encoded by CodePageEncoding and passed through KeyDerivation; the
        /// encryptor is created with a null IV. Chunks are encrypted only while encryptor is set,
        /// so this must run before the first Write for all output to be encrypted.
        /// </summary>
        protected void InitializeEncryptor(string key)
        {
			SymmetricCipher96 cipher = new SymmetricCipher96();
			byte [] keyBytes = KeyDerivation.DeriveKey(CodePageEncoding.EncodeText(key));

			encryptor = cipher.CreateEncryptor(keyBytes, null);
        }

        /// <summary>
        /// Drains until NeedsInput is true, meaning the input from the last SetInput is used up. If
        /// DeflateInto yields nothing while input is still pending, the loop stops and
        /// DecoderException is thrown.
        /// </summary>
        protected void FlushSink()
        {
            while (!sink.NeedsInput())
            {
                int available = sink.DeflateInto(buffer, 0, buffer.Length);

                if (available <= 0)
                {
                    break;
                }

                if (encryptor != null)
                {
                    TransformBuffer(buffer, 0, available);
                }
                baseStream.Write(buffer, 0, available);
            }

            if (!sink.NeedsInput())
            {
                throw new DecoderException(StringResources.LookupString(1782662929));
            }
        }

        #region Stream override functions
        public override bool CanRead
        { 
            get 
            {
                return false;
            }
        }

        public override bool CanSeek 
        { 
            get 
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get 
            {
                return this.baseStream.CanWrite; 
            }
        }

        /// <summary>
        /// Length and Position come from the base stream, so they count compressed output and not
        /// the bytes passed to Write.
        /// </summary>
        public override long Length
        {
            get 
            {
                return this.baseStream.Length; 
            }
        }

        public override long Position
        {
            get 
            { 
                return this.baseStream.Position; 
            }
            set 
            {
                throw new NotSupportedException(StringResources.LookupString(1782663013));}
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException(StringResources.LookupString(1782662843));
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException(StringResources.LookupString(1782662793));
        }

        public override int ReadByte()
        {
            throw new NotSupportedException(StringResources.LookupString(1782662874));
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException(StringResources.LookupString(1782662700));
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException(StringResources.LookupString(1782662778));
        }

        /// <summary>
        /// Async writes are rejected; callers must use Write.
        /// </summary>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException(StringResources.LookupString(1782661561));
        }
        #endregion
        #endregion

        #region Stream override functions
        /// <summary>
        /// RequestFlush and not RequestFullFlush, so the data so far is pushed out without ending
        /// the compressed stream. The base stream is flushed last so the drained bytes reach it.
        /// </summary>
        public override void Flush()
        {
			sink.RequestFlush();
            FlushSink();
			baseStream.Flush();
        }

        /// <summary>
        /// closed is set before flushing, so a second Close does nothing, even if the first one
        /// threw.
        /// </summary>
        public override void Close()
        {
            if (!closed)
            {
                closed = true;

                try
                {
                    this.FlushInternal();
                    if (encryptor != null)
                    {
                        encryptor.Dispose();
                        encryptor = null;
                    }
                }
                finally 
                {
                    // Inside finally, so the base stream is still closed when the final flush
                    // throws.
                    if (this.closeBaseStream)
                    {
                        baseStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Allocates a one-byte array on every call.
        /// </summary>
        public override void WriteByte(byte value)
        {
            byte[] temp = new byte[1];
            temp[0] = value;
            Write(temp, 0, 1);
        }

        /// <summary>
        /// The input is drained before returning, so everything the sink can produce for it has
        /// reached the base stream.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            sink.SetInput(buffer, offset, count);
            FlushSink();
        }
        #endregion

        #region Private References
        private string label;
        private ICryptoTransform encryptor;
        private byte[] buffer;
        /// <summary>
        /// Protected so derived classes can use the sink and base stream directly.
        /// </summary>
        protected CompressionLevelOption sink;
        protected Stream baseStream;
        private bool closed = false;
        #endregion
	}
