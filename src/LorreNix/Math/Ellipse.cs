using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.Math
{
    /// <summary>
    /// An ellipse by its centre, semi-axes and angle (radians, of the first axis from x).
    /// </summary>
    public class Ellipse
    {
        /// <summary>Chi-square quantile of 2 degrees of freedom for 95 % confidence.</summary>
        private const float ChiSquare95 = 5.991f;

        public Vector2 center;
        public float semiMajorAxis;
        public float semiMinorAxis;
        public float angle;

        /// <summary>
        /// The 95 % confidence ellipse of the points: centred on their mean, axes along the
        /// eigenvectors of their covariance, semi-axes sqrt(5.991 x eigenvalue).
        /// </summary>
        public static Ellipse GetConfidenceEllipse(List<Vector2> points)
        {
            Vector2 mean = Vector2.zero;
            foreach (Vector2 p in points)
                mean += p;
            mean /= points.Count;

            float sxx = 0, syy = 0, sxy = 0;
            foreach (Vector2 p in points)
            {
                Vector2 d = p - mean;
                sxx += d.x * d.x;
                syy += d.y * d.y;
                sxy += d.x * d.y;
            }
            sxx /= points.Count;
            syy /= points.Count;
            sxy /= points.Count;

            float half = (sxx + syy) / 2f;
            float root = Mathf.Sqrt((sxx - syy) * (sxx - syy) / 4f + sxy * sxy);
            return new Ellipse
            {
                center = mean,
                semiMajorAxis = Mathf.Sqrt(ChiSquare95 * (half + root)),
                semiMinorAxis = Mathf.Sqrt(ChiSquare95 * Mathf.Max(0f, half - root)),
                angle = 0.5f * Mathf.Atan2(2f * sxy, sxx - syy)
            };
        }

        public float GetEllipseArea()
        {
            return Mathf.PI * semiMajorAxis * semiMinorAxis;
        }

        /// <summary>The point of the ellipse at the given parametric angle (radians).</summary>
        public Vector2 GetCoordinatesFromAngle(float theta)
        {
            float x = semiMajorAxis * Mathf.Cos(theta), y = semiMinorAxis * Mathf.Sin(theta);
            float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
            return center + new Vector2(x * cos - y * sin, x * sin + y * cos);
        }
    }
}
