using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NLayer;

namespace NorroRa.Audio
{
    /// <summary>
    /// The samples of one sound file, read into memory once and converted to the format that
    /// <see cref="SoundManager"/> plays (<see cref="PlaybackWaveFormat"/>), so that the sound starts at once
    /// and can play any number of times, even on top of itself.
    /// </summary>
    public class CachedSound
    {
        /// <summary>
        /// The format every cached sound is converted to: the format of the mixer that plays them.
        /// </summary>
        public static readonly WaveFormat PlaybackWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);

        /// <summary>
        /// The name of the file the sound was read from (without its directory).
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The volume the sound plays at, from 0 (silent) to 1 (as recorded).
        /// </summary>
        public float Volume { get; private set; }

        /// <summary>
        /// Interleaved samples already in PlaybackWaveFormat. They are written only by the
        /// constructor and then shared, read-only, by every provider from CreateSampleProvider.
        /// </summary>
        private float[] audioData;

        /// <summary>
        /// Reads and decodes the whole MP3 file. Throws when the file is missing or cannot be decoded.
        /// </summary>
        public CachedSound(string filePath, float volume)
        {
            FileName = Path.GetFileName(filePath);
            Volume = volume;
            // The decoder and file are disposed when this block ends, so every sample must be read
            // into memory inside it.
            using (MpegFile mpegFile = new MpegFile(filePath))
            {
                audioData = ReadSamples(new MpegFileSampleProvider(mpegFile));
            }
        }

        /// <summary>
        /// Sounds already playing pick up the new volume on their next Read, because each Read
        /// fetches Volume again.
        /// </summary>
        public void SetVolume(float volume)
        {
            Volume = volume;
        }

        /// <summary>
        /// A new reader of the cached samples, from the start, for one playing of the sound.
        /// </summary>
        public ISampleProvider CreateSampleProvider()
        {
            return new CachedSoundSampleProvider(this);
        }

        private static float[] ReadSamples(ISampleProvider provider)
        {
            // The mixer accepts only inputs whose rate and channel count match its own format. The
            // rate is matched here, and mono is widened to stereo below; other channel counts are
            // left as decoded.
            if (provider.WaveFormat.SampleRate != PlaybackWaveFormat.SampleRate)
            {
                provider = new WdlResamplingSampleProvider(provider, PlaybackWaveFormat.SampleRate);
            }

            if (provider.WaveFormat.Channels == 1)
            {
                provider = new MonoToStereoSampleProvider(provider);
            }

            List<float> samples = new List<float>();
            // 44100 × 2 = 88200 floats, which is one second of stereo per Read.
            float[] buffer = new float[PlaybackWaveFormat.SampleRate * PlaybackWaveFormat.Channels];
            int samplesRead;
            while ((samplesRead = provider.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Only the first samplesRead floats are fresh; the rest of the buffer still holds
                // data from an earlier read.
                samples.AddRange(new ArraySegment<float>(buffer, 0, samplesRead));
            }

            return samples.ToArray();
        }

        /// <summary>
        /// Reads the samples of an MP3 file, decoded by NLayer.
        /// </summary>
        private class MpegFileSampleProvider : ISampleProvider
        {
            private MpegFile mpegFile;

            public WaveFormat WaveFormat { get; private set; }

            public MpegFileSampleProvider(MpegFile mpegFile)
            {
                this.mpegFile = mpegFile;
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mpegFile.SampleRate, mpegFile.Channels);
            }

            public int Read(float[] buffer, int offset, int count)
            {
                return mpegFile.ReadSamples(buffer, offset, count);
            }
        }

        /// <summary>
        /// Reads the cached samples once, applying the sound's current volume.
        /// </summary>
        private class CachedSoundSampleProvider : ISampleProvider
        {
            private CachedSound cachedSound;
            /// <summary>
            /// Counted in floats, not frames. Each provider keeps its own position, so the same
            /// sound can overlap itself.
            /// </summary>
            private long position;

            public WaveFormat WaveFormat
            {
                get { return PlaybackWaveFormat; }
            }

            public CachedSoundSampleProvider(CachedSound cachedSound)
            {
                this.cachedSound = cachedSound;
            }

            public int Read(float[] buffer, int offset, int count)
            {
                float[] data = cachedSound.audioData;
                long availableSamples = data.Length - position;
                // The result is bounded by count, so the cast to int cannot overflow. It is 0 once
                // every sample has been read.
                int samplesToCopy = (int)Math.Min(availableSamples, count);
                float volume = cachedSound.Volume;

                for (int i = 0; i < samplesToCopy; i++)
                {
                    buffer[offset + i] = data[position + i] * volume;
                }

                position += samplesToCopy;
                return samplesToCopy;
            }
        }
    }
}
