// Small working replacement for SimTransfer's KalmanFacade (the library is not served): one scalar Kalman
// filter per value, as 007's canvas calls it (construct with the value count, then GetValue for each sample).
namespace SimTransfer
{
    public class KalmanFacade
    {
        private const double DefaultProcessNoise = 0.01;
        private const double DefaultMeasureNoise = 0.1;

        private readonly double[] estimate;
        private readonly double[] errorCovariance;
        private readonly double[] processNoise;
        private readonly double[] measureNoise;
        private bool started;

        /// <summary>
        /// processNoise and measureNoise give Q and R per value; null uses the defaults.
        /// </summary>
        public KalmanFacade(int count, double[] processNoise, double[] measureNoise)
        {
            estimate = new double[count];
            errorCovariance = new double[count];
            this.processNoise = processNoise ?? Fill(count, DefaultProcessNoise);
            this.measureNoise = measureNoise ?? Fill(count, DefaultMeasureNoise);
        }

        /// <summary>
        /// Feeds one measurement per value and writes the smoothed values to output. The first call
        /// starts the filter at the measurement.
        /// </summary>
        public void GetValue(double[] input, ref double[] output)
        {
            if (output == null || output.Length < estimate.Length)
            {
                output = new double[estimate.Length];
            }
            for (int i = 0; i < estimate.Length; i++)
            {
                if (!started)
                {
                    estimate[i] = input[i];
                    errorCovariance[i] = 1;
                }
                else
                {
                    double predicted = errorCovariance[i] + processNoise[i];
                    double gain = predicted / (predicted + measureNoise[i]);
                    estimate[i] += gain * (input[i] - estimate[i]);
                    errorCovariance[i] = (1 - gain) * predicted;
                }
                output[i] = estimate[i];
            }
            started = true;
        }

        private static double[] Fill(int count, double value)
        {
            var values = new double[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = value;
            }
            return values;
        }
    }
}
