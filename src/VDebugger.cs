/*
 * Dumps floating-point image data to a binary file and hands that file to an external viewer
 * process. imdebugTexImagef reads a Texture2D back from the GPU and flattens its pixels into a
 * float array with four values per pixel. It then passes that array to imdebugBufferf, which
 * writes the file and launches the viewer.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace ShadowMap.ZenroDor
{
    static class VDebugger
    {
        public enum PixelType
        {
            FloatingPointType,
            UnsignedCharType,
        }

        /// <summary>
        /// Writes a header of width, height and channel count as 32-bit integers, followed by the
        /// single character 'f', then width * height * channel floats. A 2 by 2 image with 4
        /// channels gives a 13-byte header and 16 floats, which is 64 bytes of payload. data must
        /// hold at least that many values. The file is recreated in the current directory on each
        /// call.
        /// </summary>
        public static void imdebugBufferf(float[] data, int width, int height, int channel)
        {
            System.IO.BinaryWriter myBinaryWriter;		// To create the file
            System.IO.Stream myStream;					// To specify the type of data file to create
            int count;									// To count the data

            myStream = System.IO.File.Create("_imdebuglinkfile");	// Create the binary file
            myBinaryWriter = new System.IO.BinaryWriter(myStream);	// Initialize the new data file

            myBinaryWriter.Write(width);
            myBinaryWriter.Write(height);
            myBinaryWriter.Write(channel);
            myBinaryWriter.Write('f');

            // Write the data to the file
            int dlen = width * height * channel;

            for (count = 0; count < dlen; count++)
            {
                myBinaryWriter.Write(data[count]);
            }

            // The writer is closed before the viewer starts, so the whole file has been flushed by
            // the time the viewer opens it.
            myBinaryWriter.Close();

            Process.Start("imdebuglinker.exe", "_imdebuglinkfile");
        }

        /// <summary>
        /// Only Vector4 and HalfVector4 textures are handled; any other format leaves fdata null
        /// and nothing is written. Components are interleaved per pixel as X, Y, Z, W.
        /// </summary>
        public static void imdebugTexImagef(Texture2D tex)
        {
            float[] fdata = null;
            int width = tex.Width;
            int height = tex.Height;
            int channel = 4;

            switch (tex.Format)
            {
                case SurfaceFormat.Vector4:
                {
                    Vector4[] data = new Vector4[width * height];
                    tex.GetData(data);

                    //convert
                    fdata = new float[4 * width * height];
                    for (int i=0; i<width*height; i++)
                    {
                        fdata[4*i] = data[i].X;
                        fdata[4*i + 1] = data[i].Y;
                        fdata[4*i + 2] = data[i].Z;
                        fdata[4*i + 3] = data[i].W;
                    }

                    channel = 4;
                    break;
                }
                case SurfaceFormat.HalfVector4:
                {
                    Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4[] data = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4[width*height];
                    tex.GetData(data);

                    //convert
                    fdata = new float[4 * width * height];
                    for (int i = 0; i < width * height; i++)
                    {
                        // Half-precision values are widened to floats, so both formats produce the
                        // same file layout.
                        Vector4 temp = data[i].ToVector4();
                        fdata[4 * i] = temp.X;
                        fdata[4 * i + 1] = temp.Y;
                        fdata[4 * i + 2] = temp.Z;
                        fdata[4 * i + 3] = temp.W;
                    }

                    channel = 4;
                    break;
                }

            }

            if (fdata != null)
            {
                imdebugBufferf(fdata, width, height, channel);
            }
        }

        private static int CountChannels(SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Vector4:
                case SurfaceFormat.HalfVector4:
                    return 4;
            }

            Trace.Assert(false);
            return 0;
        }
    }
}
