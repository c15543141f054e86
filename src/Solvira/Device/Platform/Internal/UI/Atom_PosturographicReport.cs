/*
 * Exports an analysis result as a PDF report. Start registers ComputedResults as the
 * Analysis_Manager result callback and turns the report cameras off. When a result arrives, the
 * user picks a save path, FillCanvas writes the result into the report canvas, and the cameras are
 * enabled for a few frames. Each camera's target texture is then read back and placed as one page
 * image in a sharpPDF document. StartExportation is called before the dialog, and StopExportation
 * is called when the export finishes or the dialog is cancelled; if a shutdown was in progress,
 * the application then quits.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Solvira.Device.Platform.Internal.Analysis;
using LorreNix;

namespace Solvira.Device.Platform.Internal.UI
{
    /// <summary>
    /// The analysis exportation manager
    /// </summary>
    public class Atom_PosturographicReport : MonoBehaviour
    {
        public Camera[] reportCameras;
        public Text RecordData;
        public UILineRenderer FrequencyGraph;
        public Text[] VerticalAxisLabels;
        public Text DataText;
        public UILineRenderer StatokinesigramGraph;
        public UILineRenderer StatokinesigramElipseGraph;

        public RawImage FrequencyGraphImage;
        public RawImage StatokinesigramGraphImage;
        public RawImage StatokinesigramEllipseGraphImage;
        void Start()
        {
            // This assignment replaces any callback already set on the manager.
            Analysis_Manager.Instance.computedResultCallback = ComputedResults;
            foreach (var camera in reportCameras)
            {
                // The cameras stay off until an export, so they render only for reports.
                camera.enabled = false;
            }
        }
        void ComputedResults(AnalysisResult result)
        {
            if (result == null)
            {
                GameConsole.LogError("[Analysis] Can't display a null result", "", true);
                return;
            }

            GameConsole.Log("[Analysis] Start exportation", "", Analysis_Manager.Verbose);

            Analysis_Manager.Instance.StartExportation();

            // The default file name is stamped with the local date and time. An empty path means
            // the dialog was cancelled.
            string path = SFB.StandaloneFileBrowser.SaveFilePanel("Save report as...", "", "Report_" + System.DateTime.Now.ToString("yyyy_MM_dd - HH_mm_ss") + ".pdf", new[] { new SFB.ExtensionFilter("PDF", "pdf") });
            if (!string.IsNullOrEmpty(path))
            {
                // The shutdown flag is read now and passed in, so the coroutine acts on the state
                // at the time the dialog closed.
                StartCoroutine(ExportResult(result, path, Analysis_Manager.IsShutdownInProgress()));
            }
            else
            {
                Analysis_Manager.Instance.StopExportation();
                if (Analysis_Manager.IsShutdownInProgress())
                {
                    Application.Quit();
                }
            }
        }
        IEnumerator ExportResult(AnalysisResult result, string pdfPath, bool wantsToQuit)
        {
            // The canvas is filled before the cameras are enabled, so their first frames already
            // show this result.
            FillCanvas(result);

            foreach (var camera in reportCameras)
                camera.enabled = true;

            // Waiting for the end of several frames gives the enabled cameras time to render into
            // their target textures before those are read back.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            Texture2D[] textures =
                reportCameras.ToList()
                .Select(x =>
                {
                    // Each camera's targetTexture becomes one page, in the order of reportCameras.
                    return RenderTextureToTexture2D(x.targetTexture);
                })
                .ToArray();

            sharpPDF.pdfDocument document = new sharpPDF.pdfDocument("Report", "Solvira");

            sharpPDF.pdfPage[] pages =
                textures
                .Select(x =>
                {
                    // Pages are 2100 by 2970 units, the 210:297 proportion of A4.
                    sharpPDF.pdfPage tPage = document.addPage(2100, 2970);
                    Debug.Log("[Analysis] Page added !");
                    tPage.addImage(x.EncodeToJPG(), 0, 0, tPage.height, tPage.width);
                    // Each Texture2D is created for this export, so it is destroyed as soon as it
                    // has been encoded; ToArray runs this Select immediately.
                    Destroy(x);
                    return tPage;
                })
                .ToArray();

            // A file that can't be written is reported, and the export still ends below.
            try
            {
                document.createPDF(pdfPath);
                Debug.Log("[Analysis] Exported as " + pdfPath);
            }
            catch (System.Exception e)
            {
                LorreNix.GameConsole.LogException("[Analysis] Can't write the report " + pdfPath, e, true);
            }

            // The cameras are switched off whether or not the file was written.
            foreach (var camera in reportCameras)
                camera.enabled = false;

            if (wantsToQuit)
            {
                // On the quit path, this waits 3 seconds of real time, unaffected by timeScale,
                // before logging and quitting.
                yield return new WaitForSecondsRealtime(3f);

                LorreNix.GameConsole.Log("[Analysis] Exportation done", "[Report] Exported as " + pdfPath + "\nReady to quit", Analysis_Manager.Verbose);
                Analysis_Manager.Instance.StopExportation();

                Application.Quit();
            }
            else
            {
                LorreNix.GameConsole.Log("[Analysis] Exportation done", "[Report] Exported as " + pdfPath, Analysis_Manager.Verbose);
                Analysis_Manager.Instance.StopExportation();
            }
        }


        void FillCanvas(AnalysisResult result)
        {
            RecordData.text = Application.productName + " - " + System.DateTime.Now.ToString("dd/MM/yyyy");

            var maximalMagnitude = result.maximalMagnitude;
            FrequencyGraphImage.texture = result.frequencyGraphTexture.GeneratedTexture();
            for (int i = 0; i < VerticalAxisLabels.Length; i++)
            {
                Text label = VerticalAxisLabels[i];
                // Labels step by one eighth of the maximal magnitude, so a maximum of 16 gives 0,
                // 2, 4 and so on. They show whole numbers when the maximum is 8 or more, and two
                // decimals otherwise.
                float axisValue = i * maximalMagnitude / 8;
                label.text = axisValue.ToString(maximalMagnitude >= 8 ? "F0" : "F2");
            }

            // Seconds are converted to TimeSpan ticks, 10,000,000 per second, so 75.4 s is shown
            // as 00:01:15. Hours excludes whole days, so 25 hours is shown as 01.
            System.TimeSpan t = new System.TimeSpan((long)System.Math.Round(result.duration * 10000000d));
            string durationText = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);

            // The values form one newline-separated column, so their order and the blank lines
            // decide which row each value lands on. A non-positive angular speed is shown as
            // "Invalid data".
            DataText.text = durationText + "\n\n\n"
                + result.confidenceEllipseRealArea.ToString("F2") + "\n"
                + result.amplitude.x.ToString("F2") + "\n"
                + result.amplitude.y.ToString("F2") + "\n\n\n"
                + result.averageRealCog.x.ToString("F2") + "\n"
                + result.averageRealCog.y.ToString("F2") + "\n"
                + result.linearSpeed.ToString("F2") + "\n"
                + (result.angularSpeed <= 0 ? "Invalid data" : result.angularSpeed.ToString("F2")) + "\n"
                + result.mainFrequency.ToString("F2") + "\n";

            StatokinesigramGraphImage.texture = result.statokinesigramGraphTexture.GeneratedTexture();
            StatokinesigramEllipseGraphImage.texture = result.confidenceEllipseGraphTexture.GeneratedTexture();
        }


        /// <summary>
        /// ReadPixels copies from the active render texture, so rTex is made active first. RGB24
        /// drops alpha, and rTex is left active afterwards.
        /// </summary>
        Texture2D RenderTextureToTexture2D(RenderTexture rTex)
        {
            Texture2D tex = new Texture2D(rTex.width, rTex.height, TextureFormat.RGB24, false);
            RenderTexture.active = rTex;
            tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
            tex.Apply();
            return tex;
        }
    }
}
