using UnityEngine;
using System;

/// <summary>
/// Filtre de Kalman déportable sur un autre script.
/// </summary>
public class KalmanFilter{
/*===============================================================================
                                Enumerator
===============================================================================*/
	/// <summary>
	/// Modèle utilisé pour la matrice de bruit
	/// </summary>
	public enum KalmanModel
	{
		CONSTANT_VELOCITY,
		CONSTANT_ACCELERATION,
		CONSTANT_JERK
	}

/*===============================================================================
                                Variables
===============================================================================*/
	// Matrices de bruit/confiance
	protected   Matrix4x4       process_noise;
    /// <summary>
    /// State vector: x is the filtered value, y its first derivative, z and w the higher
    /// derivatives used by the acceleration and jerk models.
    /// </summary>
    protected   Vector4         X;
    protected   Matrix4x4       P;
    protected   Matrix4x4       H;
    protected   Matrix4x4       R;
    protected   KalmanModel     model;
    /// <summary>
    /// Converts elapsed milliseconds into model time units; with 0.02, a 50 ms gap gives dt = 1.
    /// </summary>
    protected   float           timeCoefficient = 0.02f;
    protected   DateTime        modelDateTime;
    private     float           processNoiseCoefficient;
    private     float           confidenceMesureCoefficient;
	private 	float 			lastMeasure;

/*===============================================================================
                        Constructeur(s)/Destructeur
===============================================================================*/
	/// <summary>
	/// Constructeur du filtre de Kalman déportable.
	/// </summary>
	/// <param name="initial_state">Position initiale</param>
	/// <param name="model">Modèle utilisé pour la matrice de bruit</param>
	/// <param name="process_noise">Bruit du processus</param>
	/// <param name="confidence_mesure">Taux de confiance portée aux données mesurées (Proche de 0 : Confiance au valeur renvoyée par les capteurs etc...)</param>
	public KalmanFilter(Vector4 initial_state, KalmanModel model = KalmanModel.CONSTANT_VELOCITY, float process_noise = 1e-2f, float confidence_mesure = 0.00121f, DateTime? initTime = null, float timeCoefficient = 0.02f)
    {
		// The time coefficient must be set before anything that later builds matrices from dt.
		this.timeCoefficient 			= timeCoefficient;
        // The model must be set before SetProcessNoise, which reads it to decide which diagonal
        // terms get the noise value.
        this.model                  	= model;

        X = initial_state;

        SetProcessNoise(process_noise);
        SetConfidenceMesure(confidence_mesure);

        // Observation matrix: Correct only feeds a measurement in x, so only x is observed.
        H = Scale(new Vector4(1, 0, 0, 0));

        // Without an explicit start time, the first Predict measures dt from construction, so a
        // long gap before the first sample yields a large first step.
        modelDateTime = (initTime == null) ? DateTime.Now : initTime.Value;
    }


/*===============================================================================
                                Predict/Correct
===============================================================================*/
	/// <summary>
	/// Estime l'évolution du processus à un temps t
	/// </summary>
	/// <param name="time">Horaire d'estimation</param>
    public Vector4 Predict(DateTime time)
    {
        // dt can be negative if time is earlier than the last prediction; the model then steps
        // backward.
        float dt = (float)(time - modelDateTime).TotalMilliseconds * timeCoefficient;
		// The clock advances here, so calling Predict twice with the same time gives dt = 0 on the
		// second call.
		modelDateTime = time;

        // Modèle de bruit
        Matrix4x4 A	= ComputePassageMatrix(dt);
		Matrix4x4 Q	= ComputeCovarianceProcess(dt);

        // Mise à jour des matrices
        X       = A * X;
        // Standard covariance propagation P = A P Aᵀ + Q; Add is needed because Matrix4x4 has no +
        // operator.
        P       = Add(A * (P * A.transpose), Q);

        return X;
    }

	/// <summary>
	/// Prédit l'évolution du processus à un temps t mais sans modifier l'état du processus
	/// </summary>
	/// <param name="time">Horaire d'estimation</param>
	public Vector4 PredictWithoutChange(DateTime time){

		// Same step as Predict but leaves X, P and the clock untouched, so it can be called any
		// number of times between measurements.
		return ComputePassageMatrix((float)(time - modelDateTime).TotalMilliseconds * timeCoefficient) * X;
    }

	/// <summary>
	/// Corrige l'état du processus par rapport à une mesure donnée
	/// </summary>
	/// <param name="measurement">Mesure de la donnée.</param>
    public Vector4 Correct(float measurement)
    {
        // Only x carries the measurement; H drops y, z and w from the comparison.
        Vector4 M       = new Vector4(measurement, 0, 0, 0);
        // Innovation
        Vector4 Y       = M - H * X;
        // Innovation Covariance
        Matrix4x4 S     = Add(H * (P * H.transpose), R);
        // Kalman gain Update
        Matrix4x4 K     = P * H.transpose * S.inverse;

        // Mise à jour des matrices
        X               = X + K * Y;
        // P = P - K H P; Remove stands in for the missing Matrix4x4 subtraction operator.
        P               = Remove(P, K * (H * P));

        return X;
    }

/*===============================================================================
                                Sous-Méthodes
===============================================================================*/
	/// <summary>
	/// Applique un filtre Kalman à l'état du processus (Penser à appeler SetConfidenceMesure et SetProcessNoise)
	/// </summary>
	/// <returns>La valeur du processus.</returns>
	/// <param name="measurement">Mesure de la donnée.</param>
	/// <param name="time">Horaire de la mesure.</param>
	public float Apply(float measurement, DateTime time)
	{
		// Kept so that Wait can replay the last value when no new sample arrives.
		lastMeasure = measurement;

		// Predict must run before Correct so the correction applies to the state at the
		// measurement time.
		Predict(time);
		return Correct(measurement).x;
	}

	public void Wait(){
		// Re-feeds the previous measurement at the current time, which holds the estimate near
		// that value while the clock moves on.
		Apply(lastMeasure, DateTime.Now);
	}

	/// <summary>
	/// Modifie la matrice de bruit du processus (plus la valeur est faible et plus on a confiance en l'évolution du processus)
	/// </summary>
	/// <param name="process_noise">La valeur du bruit</param>
	public void SetProcessNoise(float process_noise)
    {
        // Unused higher-order terms get 1 instead of the noise value; for constant velocity only x
        // and y are scaled, so z and w keep unit diagonal.
        this.process_noise          = Scale(new Vector4(process_noise,
                                                        process_noise,
																									model == KalmanModel.CONSTANT_ACCELERATION || model == KalmanModel.CONSTANT_JERK ? process_noise : 1,
																									model == KalmanModel.CONSTANT_JERK ? process_noise : 1
																									));
        this.processNoiseCoefficient = process_noise;
    }

	/// <summary>
	/// Modifie la matrices de bruit des mesures (plus la valeur est faible et plus on a confiance aux mesures effectué)
	/// </summary>
	/// <param name="confidence_mesure">La valeur de confiance</param>
	public void SetConfidenceMesure(float confidence_mesure)
    {
        // Resetting P here discards the accumulated uncertainty, so calling this mid-run restarts
        // convergence.
        P                              = Scale(new Vector4(confidence_mesure, 
                                                            confidence_mesure, 
                                                            confidence_mesure, 
                                                            confidence_mesure));

        // R uses the same value as the initial P, so both measurement noise and starting
        // uncertainty change together.
        R                              = Scale(new Vector4(confidence_mesure, 
                                                            confidence_mesure, 
                                                            confidence_mesure, 
                                                            confidence_mesure));

        this.confidenceMesureCoefficient   = confidence_mesure;
    }

	/// <summary>
	/// Computes the passage matrix.
	/// </summary>
	/// <returns>The passage matrix.</returns>
	/// <param name="dt">Temps coulé depuis la dernière prédiction.</param>
    protected Matrix4x4 ComputePassageMatrix(float dt)
    {
        // Matrix4x4 constructor takes columns, so each Vector4 below is a column; the dt in column
        // 0 adds y * dt into x.
        if(model == KalmanModel.CONSTANT_VELOCITY)
            return new Matrix4x4(new Vector4(1, 0, 0, 0),
                                 new Vector4(dt, 1, 0, 0),
                                 new Vector4(0, 0, 0, 0),
                                 new Vector4(0, 0, 0, 0));

        else if (model == KalmanModel.CONSTANT_ACCELERATION)
            return new Matrix4x4(new Vector4(1, 0, 0, 0),
                                 new Vector4(dt, 1, 0, 0),
                                 new Vector4(0.5f * dt * dt, dt, 1, 0),
                                 new Vector4(0, 0, 0, 0));

        else
            return new Matrix4x4(new Vector4(1, 0, 0, 0),
                                 new Vector4(dt, 1, 0, 0),
                                 new Vector4(0.5f * dt * dt, dt, 1, 0),
                                 new Vector4(Mathf.Pow(dt, 3) / 6, 0.5f * dt * dt, dt, 1));
    }

	/// <summary>
	/// Computes the covariance process.
	/// </summary>
	/// <returns>The covariance process.</returns>
	/// <param name="dt">Temps coulé depuis la dernière prédiction.</param>
    protected Matrix4x4 ComputeCovarianceProcess(float dt)
    {
        // process_noise multiplies on the left, so its diagonal scales the rows of this matrix.
        if (model == KalmanModel.CONSTANT_VELOCITY)
            return process_noise * new Matrix4x4(new Vector4(Mathf.Pow(dt,3) / 3, 0.5f * dt * dt, 0, 0),
                                                new Vector4(0.5f * dt * dt, dt, 0, 0),
                                                new Vector4(0, 0, 1, 0),
                                                new Vector4(0, 0, 0, 1));

        else if (model == KalmanModel.CONSTANT_ACCELERATION)
            return process_noise * new Matrix4x4(new Vector4(0.05f * Mathf.Pow(dt,5), 0.125f * Mathf.Pow(dt,4), Mathf.Pow(dt,3) / 6, 0),
                                                new Vector4(0.125f * Mathf.Pow(dt,4), Mathf.Pow(dt,3) / 3, 0.5f * dt * dt, 0),
                                                new Vector4(Mathf.Pow(dt,3) / 6, 0.5f * dt * dt, dt, 0),
                                                new Vector4(0, 0, 0, 1));
        else
            return process_noise * new Matrix4x4(new Vector4(Mathf.Pow(dt,7) / 42, Mathf.Pow(dt,6) / 30, 0.05f * Mathf.Pow(dt,5), 0.125f * Mathf.Pow(dt,4)),
                                                 new Vector4(Mathf.Pow(dt,6) / 30, 0.05f * Mathf.Pow(dt,5), 0.125f * Mathf.Pow(dt,4), Mathf.Pow(dt,3) / 6),
                                                 new Vector4(0.05f * Mathf.Pow(dt,5), 0.125f * Mathf.Pow(dt,4), Mathf.Pow(dt,3) / 3, 0.5f * dt * dt),
                                                 new Vector4(0.125f * Mathf.Pow(dt,4), Mathf.Pow(dt,3) / 6, 0.5f * dt * dt, dt));
    }

	/// <summary>
	/// Adds the two 4x4 matrices (A + B).
	/// </summary>
	/// <returns>The matrix.</returns>
	/// <param name="A">The first matrix.</param>
	/// <param name="B">The second matrix.</param>
    private static Matrix4x4 Add(Matrix4x4 A, Matrix4x4 B)
    {
        // Column-by-column sum, since Unity's Matrix4x4 only overloads multiplication.
        return new Matrix4x4(
                    A.GetColumn(0) + B.GetColumn(0),
                    A.GetColumn(1) + B.GetColumn(1),
                    A.GetColumn(2) + B.GetColumn(2),
                    A.GetColumn(3) + B.GetColumn(3));
    }

	/// <summary>
	/// Removes the second 4x4 matrix from the first (A - B).
	/// </summary>
	/// <returns>The matrix.</returns>
	/// <param name="A">The first matrix.</param>
	/// <param name="B">The second matrix.</param>
    private static Matrix4x4 Remove(Matrix4x4 A, Matrix4x4 B)
    {
        return new Matrix4x4(
                    A.GetColumn(0) - B.GetColumn(0),
                    A.GetColumn(1) - B.GetColumn(1),
                    A.GetColumn(2) - B.GetColumn(2),
                    A.GetColumn(3) - B.GetColumn(3));
    }

	/// <summary>
	/// Specifies the scaling vector of a 4x4 matrix.
	/// </summary>
	/// <returns>The scaled 4x4 matrix.</returns>
	/// <param name="scaleValues">The scaling values.</param>
    private static Matrix4x4 Scale(Vector4 scaleValues)
    {
        // Diagonal matrix built column by column from the four components.
        return new Matrix4x4(
            new Vector4(scaleValues.x, 0, 0, 0),
            new Vector4(0, scaleValues.y, 0, 0),
            new Vector4(0, 0, scaleValues.z, 0),
            new Vector4(0, 0, 0, scaleValues.w));
    }
	
/*===============================================================================
                                Getter/Setter
===============================================================================*/
	/// <summary>
	/// Obtient la confiance du processus.
	/// </summary>
	/// <returns>La confiance du processus.</returns>
	internal float GetProcessNoise(){
		return this.processNoiseCoefficient;
	}

	/// <summary>
	/// Obtient la confiance des mesures.
	/// </summary>
	/// <returns>La confiance des mesures.</returns>
	internal float GetConfidenceMesure(){
		return this.confidenceMesureCoefficient;
	}
}
