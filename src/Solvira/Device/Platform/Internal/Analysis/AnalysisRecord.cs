/*
 * Records a stream of balance samples (centre of gravity, motion modifiers, surge and camera pose)
 * and turns them into posture statistics and graph images. AnalysisRecord.Record stamps each
 * sample with the current time and drops it if it approximately equals the last kept one.
 * Otherwise it stores the sample and folds it into the running figures of its AnalysisResult.
 * Compute must be called after recording to run the frequency analysis, confidence ellipses and
 * 1024x1024 graph textures over the stored list; with fewer than 64 samples it only logs an error.
 * GetResult returns the same AnalysisResult object that both stages fill.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using AForge.Math;
using LorreNix;
using LorreNix.Math;

namespace Solvira.Device.Platform.Internal.Analysis
{
    /// <summary>
    /// Owns the sample list and the result it feeds. The result is created once per record and
    /// updated in place, and nothing here clears either.
    /// </summary>
    [Serializable]
    public class AnalysisRecord
    {
        #region Private
        private DateTime? _startDate = null;
        /// <summary>
        /// Kept samples in arrival order; this is the list that Compute hands to
        /// ComputeAdvancedResults.
        /// </summary>
        private List<RecordedData> _recordedData = new List<RecordedData>();
        private AnalysisResult _analysisResult = null;
        #endregion Private

        #region Public
        /// <summary>
        /// Wall-clock seconds since construction, read from DateTime.Now on each access, so it
        /// keeps growing after recording stops.
        /// </summary>
        public float TotalSeconds
        {
            get { return _startDate.HasValue ? (float)(DateTime.Now - _startDate.Value).TotalSeconds : 0.0f; }
        }
        public int Count
        {
            get { return _recordedData.Count; }
        }
        #endregion Public


        #region Constructor
        public AnalysisRecord()
        {
            _startDate = DateTime.Now;
            _recordedData = new List<RecordedData>();
            _analysisResult = new AnalysisResult();
        }
        #endregion Contructor


        #region Public Methods
        /// <summary>
        /// Each call builds a RecordedData stamped with DateTime.Now. A sample that comes within 1
        /// ms of the last kept one, or matches it within 0.001 on CoG, modifiers and surge, is
        /// discarded, so the list holds only changes.
        /// </summary>
        public void Record(bool isStaticVRReady, Vector2 staticVRCoG, Vector2 staticVRRealCoG, bool isMotionVRReady, LogicalModifiers motionVRLogicialModifiers, bool isMotionVRPlusReady, float motionVRPlusSurge, Vector3 cameraLocalPosition, Quaternion cameraLocalRotation)
        {
            RecordedData recordedData = new RecordedData(DateTime.Now, isStaticVRReady, staticVRCoG, staticVRRealCoG, isMotionVRReady, motionVRLogicialModifiers, isMotionVRPlusReady, motionVRPlusSurge, cameraLocalPosition, cameraLocalRotation);
            if (_recordedData.Count == 0 || !_recordedData[_recordedData.Count - 1].EqualsApproximatly(recordedData))
            {
                _recordedData.Add(recordedData);
                // Running averages, bounds, path length and statokinesigram points see only kept
                // samples, in arrival order.
                _analysisResult.UpdateSimpleResults(recordedData);
            }
        }
        /// <summary>
        /// Runs the FFT, ellipse and graph stages over every kept sample, reading the whole list as
        /// it stands at the moment of the call.
        /// </summary>
        public void Compute()
        {
            _analysisResult.ComputeAdvancedResults(_recordedData);
        }
        /// <summary>
        /// Returns the live object, not a copy, so later Record calls keep changing it.
        /// </summary>
        public AnalysisResult GetResult()
        {
            return _analysisResult;
        }
        #endregion Public Methods
    }

    /// <summary>
    /// Accumulates results in two stages. UpdateSimpleResults runs once per kept sample and keeps
    /// running averages, bounds, path length and graph points. ComputeAdvancedResults runs over the
    /// full list and adds the spectrum, ellipses and textures. Graph point lists hold values scaled
    /// to 0 to 1 so they can be drawn at any texture size.
    /// </summary>
    public class AnalysisResult
    {
        #region Private Classes
        /// <summary>
        /// One FFT bin: its frequency in Hz and the magnitude of its complex value.
        /// </summary>
        [Serializable]
        private class FourrierResult
        {
            public float frequency;
            public float magnitude;
            public FourrierResult(float frequency, float magnitude)
            {
                this.frequency = frequency;
                this.magnitude = magnitude;
            }
        }
        #endregion Private Classes


        #region Public Classes
        [Serializable]
        public class ThreadTexture
        {
            public Color[] array;
            public int width;
            public int height;
            public ThreadTexture(int width, int height)
            {
                array = new Color[width * height];
                this.width = width;
                this.height = height;
            }
            public ThreadTexture(int width, int height, Color baseColor)
            {
                array = new Color[width * height];
                this.width = width;
                this.height = height;
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = baseColor;
                }
            }
            public void DrawLine(Vector2 point1, Vector2 point2, Color color, float thickness = 1.0f, bool smooth = true)
            {
                // Steps once per pixel of Manhattan distance, so (0,0) to (3,4) gives 7 steps at t
                // = 0, 1/7 ... 6/7. Because t never reaches 1, the end point is left to the next
                // segment's start, and two equal points draw nothing.
                int iterations = Mathf.CeilToInt(Mathf.Abs(point2.x - point1.x) + Mathf.Abs(point2.y - point1.y));
                Vector2 point;
                for (int i = 0; i < iterations; i++)
                {
                    point = Vector2.Lerp(point1, point2, (float)i / iterations);
                    SetDot(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y), color, thickness, smooth);
                }
            }
            private Color Opaque(Color c)
            {
                return new Color(c.r, c.g, c.b);
            }
            public void SetDot(int x, int y, Color color, float thickness = 1.0f, bool smooth = true)
            {
                // Stamps a square around (x, y). With thickness 3 at x = 10 the range runs from
                // floor(8.5) = 8 to ceil(11.5) = 12, which is five pixels wide.
                Vector2Int min = new Vector2Int(Mathf.FloorToInt(x - thickness / 2), Mathf.FloorToInt(y - thickness / 2));
                Vector2Int max = new Vector2Int(Mathf.CeilToInt(x + thickness / 2), Mathf.CeilToInt(y + thickness / 2));
                float distance = 0.0f;
                for (int ix = min.x; ix <= max.x; ix++)
                {
                    for (int iy = min.y; iy <= max.y; iy++)
                    {
                        distance = Vector2.Distance(new Vector2(ix, iy), new Vector2(x, y));
                        // With smooth off, every pixel in the square gets the colour's own alpha;
                        // DrawLineOnTexture passes false.
                        SetPixel(ix
                            , iy
                            , new Color(
                                color.r
                                , color.g
                                , color.b
                                , smooth ? Mathf.Clamp01(color.a * distance / (thickness * 0.5f)) : color.a
                            )
                        );
                    }
                }
            }
            public void SetPixel(int x, int y, Color color)
            {
                // Pixels outside the array are skipped, so dots near an edge are clipped instead
                // of wrapping into another row.
                if (x < 0 || x >= width || y < 0 || y >= height)
                {
                    return;
                }
                // Colour alpha is blended in but the stored pixel is always made opaque: Opaque
                // keeps RGB and sets alpha to 1.
                array[x + y * width] = Color.Lerp(Opaque(array[x + y * width]), Opaque(color), color.a);
            }
            public Texture2D GeneratedTexture()
            {
                // Builds a new Texture2D from the array on each call, and the caller owns it, as
                // ExportAsPNG shows by destroying its texture.
                Texture2D result = new Texture2D(width, height);
                result.SetPixels(array);
                result.Apply();
                return result;
            }

            internal void ExportAsPNG(string path)
            {
                Texture2D export = GeneratedTexture();
                // Unity's boolean test on the object is false when it is null or destroyed.
                if (export)
                {
                    System.IO.File.WriteAllBytes(path, export.EncodeToPNG());
                    UnityEngine.Object.Destroy(export);
                }
            }
        }
        #endregion Public Cclasses


        //Raw results
        public float length = 0.0f;
        /// <summary>
        /// Sum of the time gaps between consecutive kept samples, in seconds.
        /// </summary>
        public float duration = 0.0f;
        public float linearSpeed = 0.0f;
        public float angularSpeed = 0.0f;
        public float detectedPatientHeight = 0.0f;
        //Calculated results
        public Vector2 averageCoG = Vector2.zero;
        public Vector2 averageRealCog = Vector2.zero;
        public Vector2 minBoundRealCoG = Vector2.zero;
        public Vector2 maxBoundRealCoG = Vector2.zero;
        public Vector2 amplitude = Vector2.zero;
        /// <summary>
        /// previousRealCoG and previousDateTime hold the last kept sample so the next call can
        /// measure its step; they are ignored while _dataCount is 0.
        /// </summary>
        private Vector2 previousRealCoG = Vector2.zero;
        private DateTime previousDateTime;
        //Advanced results
        public const float minimalFrequency = 1.0f;
        public const float maximalFrequency = 8.0f;
        /// <summary>
        /// Peak spectrum magnitude around 1 to 8 Hz, rounded up to a graph scale;
        /// frequencyGraphPoints divide by it.
        /// </summary>
        public float maximalMagnitude = 0.0f;
        public float mainFrequency = 0.0f;
        public Ellipse confidenceEllipse = null;
        public Ellipse confidenceEllipseReal = null;
        public float confidenceEllipseRealArea = 0.0f;
        public List<Vector2> statokinesigramGraphPoints = new List<Vector2>(); //From 0 to 1
        public List<Vector2> frequencyGraphPoints = new List<Vector2>();//From 0 to 1
        public List<Vector2> confidenceEllipseGraphPoints = new List<Vector2>();//From 0 to 1
        public ThreadTexture statokinesigramGraphTexture = null;
        public ThreadTexture frequencyGraphTexture = null;
        public ThreadTexture confidenceEllipseGraphTexture = null;
        /// <summary>
        /// Number of samples folded in so far, used as the weight of the running averages and as
        /// the first-sample switch.
        /// </summary>
        private int _dataCount = 0;


        #region Constructor
        public AnalysisResult()
        {
        }
        #endregion Contructor


        #region Public Functions
        public void UpdateSimpleResults(RecordedData recordedData)
        {
            // Running means: with a current mean of 2 over 3 samples and a new value of 6,
            // AdaptativeAverage gives (2*3 + 6) / 4 = 3.
            averageCoG = AdaptativeAverage(averageCoG, recordedData.staticVRCoG, _dataCount);
            averageRealCog = AdaptativeAverage(averageRealCog, recordedData.staticVRRealCoG, _dataCount);

            // Bounds start at the first sample, so amplitude measures the sway alone.
            if (_dataCount == 0)
                minBoundRealCoG = maxBoundRealCoG = recordedData.staticVRRealCoG;
            if (recordedData.staticVRRealCoG.x < minBoundRealCoG.x)
                minBoundRealCoG.x = recordedData.staticVRRealCoG.x;
            if (recordedData.staticVRRealCoG.x > maxBoundRealCoG.x)
                maxBoundRealCoG.x = recordedData.staticVRRealCoG.x;
            if (recordedData.staticVRRealCoG.y < minBoundRealCoG.y)
                minBoundRealCoG.y = recordedData.staticVRRealCoG.y;
            if (recordedData.staticVRRealCoG.y > maxBoundRealCoG.y)
                maxBoundRealCoG.y = recordedData.staticVRRealCoG.y;
            // Amplitude is the width of the bounding box of the real CoG, so x running from -4 to
            // 6 gives 10.
            amplitude.x = Mathf.Abs(maxBoundRealCoG.x - minBoundRealCoG.x);
            amplitude.y = Mathf.Abs(maxBoundRealCoG.y - minBoundRealCoG.y);


            // Path step from the previous kept sample; the first sample has no predecessor and
            // adds 0.
            float distance = _dataCount > 0 ? Vector2.Distance(previousRealCoG, recordedData.staticVRRealCoG) : 0.0f;
            previousRealCoG = recordedData.staticVRRealCoG;

            // Previous minus current is negative as time advances, so Abs gives the positive gap;
            // the first sample adds 0.
            float deltaTime = Mathf.Abs(_dataCount > 0 ? (float)(previousDateTime - recordedData.date).TotalSeconds : 0.0f);
            previousDateTime = recordedData.date;


            length += distance;
            duration += deltaTime;

            // Guarded against a zero gap. The first sample's speed of 0 still enters the mean.
            float localLinearSpeed = deltaTime != 0.0f ? distance / deltaTime : 0.0f;
            linearSpeed = AdaptativeAverage(linearSpeed, localLinearSpeed, _dataCount);

            //Detect the patient height (and do not allow the patient to lift his head that much)
            if (recordedData.cameraLocalPosition.y < 2.3f)
                detectedPatientHeight = Mathf.Max(detectedPatientHeight, recordedData.cameraLocalPosition.y);


            //Theta (degres) = (asin(dX / (comp*R)) * 180.0f / PI) / dT
            float localAngularSpeed = (Mathf.Asin(distance / (Mathf.Clamp(detectedPatientHeight, 1.67f, 2.5f) * 1000.0f * 0.5527f)) * 57.29578f /* *180f/PI */) / deltaTime;
            // For the first sample, distance and gap are both 0, so asin(0) / 0 is NaN and is
            // skipped here. An arcsine argument above 1 is skipped the same way, while _dataCount
            // still grows.
            if (!float.IsNaN(localAngularSpeed))
                angularSpeed = AdaptativeAverage(angularSpeed, localAngularSpeed, _dataCount);


            //INFO : + 1/2 pour avoir les valeurs entre 0 et 1
            statokinesigramGraphPoints.Add((recordedData.staticVRCoG + Vector2.one) * 0.5f);
            // Incremented last, so every step above sees the count from before this sample.
            _dataCount++;
        }
        /// <summary>
        /// Needs 64 to 16384 samples. Below 64 it logs and returns with every advanced field
        /// unchanged. Above 16384 it keeps only the first 16384 for the spectrum and ellipses,
        /// while the statokinesigram still draws every point.
        /// </summary>
        public void ComputeAdvancedResults(List<RecordedData> recordedData)
        {
            //Criterions checks
            if (recordedData.Count < 64)
            {
                GameConsole.LogError("[Analysis] Not enought data for computation", recordedData.Count + " data recorded but the minimum is 64.", true);
                return;
            }
            if (recordedData.Count > 16384)
            {
                GameConsole.LogError("[Analysis] To many data for computation", recordedData.Count + " data recorded but the maximum is 16384.\nData array will be cropped.", true);
                recordedData = recordedData.GetRange(0, 16384);
            }
            GameConsole.Log("[Analysis] Start computation", string.Empty, Analysis_Manager.Verbose);


            // Timing for the verbose log, restarted after each stage so each message reports that
            // stage alone.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();


            //FFT
            // Over the span of the analysed samples, which a crop above makes shorter than the duration.
            float frequencyStep = recordedData.Count / (float)(recordedData[recordedData.Count - 1].date - recordedData[0].date).TotalSeconds; //in Hz (same as 1 / deltaTime where deltaTime is in seconds)
            // The sample count is at most 16384 = 2^14 here, so ceil(log2 count) is at most 14 and
            // the array always has 16384 entries, zero-filled past the samples.
            int complexArraySize = (int)Mathf.Pow(2, Mathf.Max(14, Mathf.Ceil(Mathf.Log(recordedData.Count, 2.0f))));
            Complex[] complexes = new Complex[complexArraySize];
            for (int i = 0; i < complexes.Length; i++)
            {
                // The CoP path as x + iy, so that a sway along any line shows at its own frequency.
                complexes[i] = i < recordedData.Count ? new Complex(recordedData[i].staticVRRealCoG.x, recordedData[i].staticVRRealCoG.y) : new Complex(0, 0) /*not recorded data are filled to Zero*/;
            }
            //Direct Fourier Transform
            FourierTransform.FFT(complexes, FourierTransform.Direction.Forward);

            GameConsole.Log("[Analysis] FFT computation done", "Performed in " + stopwatch.Elapsed.TotalSeconds.ToString("F3") + "s", Analysis_Manager.Verbose);
            stopwatch.Restart();


            //FFT analysis
            List<FourrierResult> fourrierResults = new List<FourrierResult>();
            // Bin spacing is the mean sample rate over the array length. For example, 600 samples
            // over 10 s give 60 Hz, and 60 / 16384 is about 0.0037 Hz per bin, so bin i sits at i
            // times that.
            float distanceBetweenTwoPointsInHz = frequencyStep / complexes.Length;
            for (int i = 0; i < complexes.Length; i++)
            {
                fourrierResults.Add(new FourrierResult(i * distanceBetweenTwoPointsInHz, (float)complexes[i].Magnitude));
            }
            // The scan runs from the last bin below 1 Hz to the first bin above 8 Hz, one bin past
            // each end. maximalMagnitude counts those edge bins, but mainFrequency uses only bins
            // inside 1 to 8 Hz. If no bin passes 8 Hz, FindIndex returns -1 and the loop is
            // skipped. The peak is then rounded up, 12.3 to 14 (the next multiple of 7) or 3.2 to
            // 4.
            int indexMin = fourrierResults.FindLastIndex((x) => x.frequency < minimalFrequency);
            int indexMax = fourrierResults.FindIndex((x) => x.frequency > maximalFrequency);
            float maximalMagnitudeInFrequencyRange = 0;
            for (int i = indexMin; i <= indexMax; i++)
            {
                if (maximalMagnitude <= fourrierResults[i].magnitude)
                    maximalMagnitude = fourrierResults[i].magnitude;

                if (fourrierResults[i].frequency >= minimalFrequency && fourrierResults[i].frequency <= maximalFrequency)
                {
                    if (maximalMagnitudeInFrequencyRange <= fourrierResults[i].magnitude)
                    {
                        maximalMagnitudeInFrequencyRange = fourrierResults[i].magnitude;
                        mainFrequency = fourrierResults[i].frequency;
                    }
                }
            }
            //Make the max more UI / UX friendly for graph display
            maximalMagnitude = maximalMagnitude > 5.0f ? Mathf.Ceil(maximalMagnitude / 7.0f) * 7.0f : Mathf.Ceil(maximalMagnitude);
            //We want the frequency graph to be smooth and we want it to range from minF to maxF
            for (int i = 0; i < 1024; i++)
            {
                //1024 is arbitrary but it seems to be a reasonnable quantity of points to display on a graph
                float positionR = (float)i / (1024 - 1);
                // Point i lies at 1 + 7 * i / 1023 Hz, so i = 0 is 1 Hz and i = 1023 is 8 Hz.
                float frequency = Mathf.Lerp(minimalFrequency, maximalFrequency, positionR);
                // The bracketing bins are the last one below the target and the one after it. Both
                // lie inside the scanned range, so each interpolated magnitude is at most the
                // rounded peak and y stays within 0 to 1.
                int indexBelowOrEqual = fourrierResults.FindLastIndex((x) => x.frequency < frequency);
                int indexAboveOrEqual = indexBelowOrEqual + 1;
                //Another safelock
                indexBelowOrEqual = Mathf.Clamp(indexBelowOrEqual, 0, fourrierResults.Count - 1);
                // The clamps keep both indices in the list at its ends. When both land on the same
                // bin, InverseLerp returns 0 and that bin's magnitude is used.
                indexAboveOrEqual = Mathf.Clamp(indexAboveOrEqual, 0, fourrierResults.Count - 1);

                //We calculate the position between the frequencies we have
                float lerpPosition = Mathf.InverseLerp(fourrierResults[indexBelowOrEqual].frequency, fourrierResults[indexAboveOrEqual].frequency, frequency);

                //And then we lerp the resulting magnitude
                float magnitude = Mathf.Lerp(fourrierResults[indexBelowOrEqual].magnitude, fourrierResults[indexAboveOrEqual].magnitude, lerpPosition);

                //Graph point to maximum magnitude ratio with X being the index ratio in list
                frequencyGraphPoints.Add(new Vector2(positionR, magnitude / maximalMagnitude));

            }

            GameConsole.Log("[Analysis] FFT analysis done", "Performed in " + stopwatch.Elapsed.TotalSeconds.ToString("F3") + "s", Analysis_Manager.Verbose);
            stopwatch.Restart();


            //While computing it using the CoGs or the RealCoGs will result to the same ellipse shape, we use the real CoG (milimeters) because it is more human readable 
            confidenceEllipseReal = Ellipse.GetConfidenceEllipse(recordedData.Select(data => data.staticVRRealCoG).ToList());
            confidenceEllipseRealArea = confidenceEllipseReal.GetEllipseArea();
            confidenceEllipse = Ellipse.GetConfidenceEllipse(recordedData.Select(data => data.staticVRCoG).ToList());
            //It then creates a graph by resolving coordinates from the angle and we shift it to the 0 to 1 range
            confidenceEllipseGraphPoints = new List<Vector2>();
            // 361 points for 0 to 360 degrees inclusive, so the last point repeats the first and
            // the outline closes; (p + 1) / 2 maps -1..1 into 0..1.
            for (int angle = 0; angle <= 360; angle++)
            {
                confidenceEllipseGraphPoints.Add((confidenceEllipse.GetCoordinatesFromAngle(angle * Mathf.Deg2Rad) + Vector2.one) / 2.0f);
            }

            GameConsole.Log("[Analysis] Confidence ellipse calculated", "Performed in " + stopwatch.Elapsed.TotalSeconds.ToString("F3") + "s", Analysis_Manager.Verbose);
            stopwatch.Restart();


            // Each graph is drawn as straight segments between consecutive points on a 1024x1024
            // canvas.
            statokinesigramGraphTexture = new ThreadTexture(1024, 1024, Color.white);
            for (int i = 1; i < statokinesigramGraphPoints.Count; i++)
            {
                DrawLineOnTexture(statokinesigramGraphTexture, statokinesigramGraphPoints[i - 1], statokinesigramGraphPoints[i], SolviraColor.Blue, 3);
            }

            frequencyGraphTexture = new ThreadTexture(1024, 1024, Color.white);
            for (int i = 1; i < frequencyGraphPoints.Count; i++)
            {
                DrawLineOnTexture(frequencyGraphTexture, frequencyGraphPoints[i - 1], frequencyGraphPoints[i], SolviraColor.Blue, 2);
            }

            confidenceEllipseGraphTexture = new ThreadTexture(1024, 1024, Color.clear);
            for (int i = 1; i < confidenceEllipseGraphPoints.Count; i++)
            {
                // Draws the ellipse onto its own cleared texture, shown over the statokinesigram.
                DrawLineOnTexture(confidenceEllipseGraphTexture, confidenceEllipseGraphPoints[i - 1], confidenceEllipseGraphPoints[i], SolviraColor.Orange, 3);
            }

            GameConsole.Log("[Analysis] Graphs created", "Performed in " + stopwatch.Elapsed.TotalSeconds.ToString("F3") + "s", Analysis_Manager.Verbose);
            stopwatch.Restart();
        }
        /// <summary>
        /// Scales 0-to-1 coordinates to pixels, so 0.5 on a 1024 texture gives 512. A coordinate of
        /// 1 gives 1024, one past the last pixel, which SetPixel drops.
        /// </summary>
        private void DrawLineOnTexture(ThreadTexture texture, Vector2 normalizedPoint1, Vector2 normalizedPoint2, Color color, int thickness)
        {
            Vector2Int texturePoint1 = new Vector2Int(Mathf.RoundToInt(normalizedPoint1.x * texture.width), Mathf.RoundToInt(normalizedPoint1.y * texture.height));
            Vector2Int texturePoint2 = new Vector2Int(Mathf.RoundToInt(normalizedPoint2.x * texture.width), Mathf.RoundToInt(normalizedPoint2.y * texture.height));
            texture.DrawLine(texturePoint1, texturePoint2, color, thickness, false);
        }
        /// <summary>
        /// Running mean through dynamic, so the same code serves float and Vector2 by resolving *
        /// and / at run time; T must support multiplying and dividing by a number.
        /// </summary>
        private T AdaptativeAverage<T>(T currentValue, T newValue, int currentCount)
        {
            return (T)(((dynamic)currentValue * currentCount + newValue) / (currentCount + 1));
        }
        /// <summary>
        /// Multi-line summary with units in mm, s, Hz and degrees. The advanced lines show 0 until
        /// ComputeAdvancedResults has run.
        /// </summary>
        public override string ToString()
        {
            List<string> stringBuilder = new List<string>();
            stringBuilder.Add("Simple results:");
            stringBuilder.Add(" - averageCoG: " + averageCoG.ToString("F2"));
            stringBuilder.Add(" - averageRealCog: [" + averageRealCog.x.ToString("F2") + "mm, " + averageRealCog.y.ToString("F2") + "mm]");
            stringBuilder.Add(" - minBoundRealCoG: [" + minBoundRealCoG.x.ToString("F2") + "mm, " + minBoundRealCoG.y.ToString("F2") + "mm]");
            stringBuilder.Add(" - maxBoundRealCoG: [" + maxBoundRealCoG.x.ToString("F2") + "mm, " + maxBoundRealCoG.y.ToString("F2") + "mm]");
            stringBuilder.Add(" - amplitude: [" + amplitude.x.ToString("F2") + "mm, " + amplitude.y.ToString("F2") + "mm]");
            stringBuilder.Add(" - length: " + length.ToString("F2") + "mm");
            stringBuilder.Add(" - duration: " + duration.ToString("F2") + "s");
            stringBuilder.Add(" - linearSpeed: " + linearSpeed.ToString("F2") + "mm/s");
            stringBuilder.Add(" - angularSpeed: " + angularSpeed.ToString("F2") + "°/s");
            stringBuilder.Add(" - detectedPatientHeight: " + detectedPatientHeight.ToString("F2") + "m");
            stringBuilder.Add("Advanced results:");
            stringBuilder.Add(" - maximalMagnitude: " + maximalMagnitude.ToString("F2") + "mm");
            stringBuilder.Add(" - mainFrequency: " + mainFrequency.ToString("F2") + "Hz");
            stringBuilder.Add(" - confidenceEllipseArea: " + confidenceEllipseRealArea.ToString("F2") + "mm²");
            return string.Join("\n", stringBuilder);
        }
        #endregion Public Functions
    }

    /// <summary>
    /// A snapshot of one recorded moment. Record builds one per call, and its public fields carry
    /// the values into the analysis.
    /// </summary>
    [Serializable]
    public class RecordedData
    {
        #region Public
        public DateTime date;

        public bool isStaticVRReady;
        public Vector2 staticVRCoG;
        public Vector2 staticVRRealCoG;

        public bool isMotionVRReady;
        public LogicalModifiers motionVRLogicialModifiers;

        public bool isMotionVRPlusReady;
        public float motionVRPlusSurge;

        public Vector3 cameraLocalPosition;
        public Quaternion cameraLocalRotation;
        #endregion Public


        #region Constructor
        public RecordedData(DateTime date, bool isStaticVRReady, Vector2 staticVRCoG, Vector2 staticVRRealCoG, bool isMotionVRReady, LogicalModifiers motionVRLogicialModifiers, bool isMotionVRPlusReady, float motionVRPlusSurge, Vector3 cameraLocalPosition, Quaternion cameraLocalRotation)
        {
            this.date = date;
            this.isStaticVRReady = isStaticVRReady;
            this.staticVRCoG = staticVRCoG;
            this.staticVRRealCoG = staticVRRealCoG;
            this.isMotionVRReady = isMotionVRReady;
            this.motionVRLogicialModifiers = motionVRLogicialModifiers;
            this.isMotionVRPlusReady = isMotionVRPlusReady;
            this.motionVRPlusSurge = motionVRPlusSurge;
            this.cameraLocalPosition = cameraLocalPosition;
            this.cameraLocalRotation = cameraLocalRotation;
        }
        #endregion Contructor


        #region Public Methods
        /// <summary>
        /// Within 1 ms the two samples count as equal whatever their values. Otherwise they differ
        /// only if the CoG, the modifiers taken as vectors, or the surge move past their tolerance;
        /// real CoG, ready flags and camera pose are not compared.
        /// </summary>
        public bool EqualsApproximatly(RecordedData other, float staticVRDistance = 0.001f, float motionVRDistance = 0.001f, float motionVRPlusDistance = 0.001f)
        {
            if (Mathf.Abs((float)(date - other.date).TotalSeconds) < 0.001f)
            {
                return true;
            }
            if (Vector2.Distance(staticVRCoG, other.staticVRCoG) > staticVRDistance
                || Vector3.Distance(motionVRLogicialModifiers.ToVector3(), other.motionVRLogicialModifiers.ToVector3()) > motionVRDistance
                || Mathf.Abs(motionVRPlusSurge - other.motionVRPlusSurge) > motionVRPlusDistance)
            {
                return false;
            }
            return true;
        }
        #endregion Public Methods
    }
}
