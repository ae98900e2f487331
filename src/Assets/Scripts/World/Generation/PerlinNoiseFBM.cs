using System;

namespace JalleNor.PixCraft.World.Generation
{
    /// <summary>
    /// Fractal (fBm) Perlin noise over world x/z, seeded from the world's seed.
    /// A map cell's value depends on its world point only, so neighbouring chunks join.
    /// Generate only reads the permutation table, so worker threads may share one instance.
    /// </summary>
    public class PerlinNoiseFBM
    {
        /// <summary>
        /// Frequency of the first octave, per block
        /// </summary>
        private const double BaseFrequency = 1.0 / 58.0;

        /// <summary>
        /// Stretches the octave sum (spread about 0.26 per octave) to a spread of about 0.5 before clamping to [-1, 1]
        /// </summary>
        private const double Contrast = 1.9;

        /// <summary>
        /// Generate reads this field once per sample, so replacing the whole array in Init never
        /// exposes a half-built table.
        /// </summary>
        private int[] _permutation = new int[512];

        /// <summary>
        /// Builds the permutation table from WorldController.RandomSeed; call after the world's settings are loaded
        /// </summary>
        public void Init()
        {
            // The same seed always gives the same table, so a world regenerates the same terrain.
            System.Random random = new System.Random(WorldController.RandomSeed);
            int[] permutation = new int[512];

            for (int i = 0; i < 256; i++)
            {
                permutation[i] = i;
            }

            // Fisher–Yates shuffle: j ranges over 0..i, so every ordering of 0..255 is equally
            // likely for a given seed.
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int swap = permutation[i];
                permutation[i] = permutation[j];
                permutation[j] = swap;
            }

            // The second half repeats the first, so p[a + 1] can reach 255 + 255 + 1 = 511 without
            // wrapping the index.
            Array.Copy(permutation, 0, permutation, 256, 256);
            _permutation = permutation;
        }

        /// <summary>
        /// Fills map[i][j] with noise in [-1, 1] at world point (offX * width + i, offZ * height + j)
        /// </summary>
        /// <param name="octaves">Number of layers (8 if not given)</param>
        /// <param name="persistence">Amplitude factor from one layer to the next (0.5 if not given)</param>
        /// <param name="lacunarity">Frequency factor from one layer to the next (2 if not given)</param>
        public void Generate(float[][] map, int width, int height, int offX, int offZ, int? octaves = null, float? persistence = null, float? lacunarity = null)
        {
            int octaveCount = octaves ?? 8;
            double gain = persistence ?? 0.5f;
            double frequencyGain = lacunarity ?? 2f;

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // Cast before multiplying so offX * width cannot overflow int on far-out
                    // chunks.
                    double x = (double)offX * width + i;
                    double z = (double)offZ * height + j;
                    double sum = 0, amplitude = 1, frequency = BaseFrequency, power = 0;

                    for (int octave = 0; octave < octaveCount; octave++)
                    {
                        // Per-octave offsets stop every layer from hitting its zero lattice point
                        // at the same world point, such as the origin.
                        sum += amplitude * Noise(x * frequency + octave * 31.7, z * frequency + octave * 47.3);
                        // The sqrt of power scales the sum to unit amplitude. With gain 0.5 and 8
                        // octaves, power is about 1.333 and the divisor is about 1.155. At least
                        // one octave is needed, or power stays 0.
                        power += amplitude * amplitude;
                        amplitude *= gain;
                        frequency *= frequencyGain;
                    }

                    map[i][j] = (float)Math.Max(-1.0, Math.Min(1.0, Contrast * sum / Math.Sqrt(power)));
                }
            }
        }

        private double Noise(double x, double y)
        {
            int[] p = _permutation;
            double floorX = Math.Floor(x);
            double floorY = Math.Floor(y);
            // The mask wraps negative cells into 0..255, so floor -1 gives 255, and the pattern
            // repeats every 256 units of scaled coordinate.
            int xi = (int)((long)floorX & 255);
            int yi = (int)((long)floorY & 255);
            x -= floorX;
            y -= floorY;
            // 6t^5 - 15t^4 + 10t^3 has zero slope and curvature at 0 and 1, so neighbouring cells
            // join smoothly.
            double u = Fade(x);
            double v = Fade(y);
            int a = p[xi] + yi;
            int b = p[xi + 1] + yi;

            return Lerp(Lerp(Gradient(p[a], x, y), Gradient(p[b], x - 1, y), u),
                        Lerp(Gradient(p[a + 1], x, y - 1), Gradient(p[b + 1], x - 1, y - 1), u), v);
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        private static double Gradient(int hash, double x, double y)
        {
            // The low three bits choose one of eight gradient directions.
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
    }
}
