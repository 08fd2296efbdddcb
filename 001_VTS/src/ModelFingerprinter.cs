using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;

/// <summary>Helps generating a fingerprint for loaded Live2D models.
/// 
/// NOTE: This class is currently NOT thread-safe, so it needs to run on the Unity thread.
/// </summary>
public class ModelFingerprinter : SingletonMonoBehaviour<ModelFingerprinter> {
    /// <summary>
    /// Prefix for every log line from this class, so fingerprint output can be filtered in the log.
    /// </summary>
    private const string LOG_TAG = "[ModelFingerprint]";


    private const string VTS_MODEL_FP_HASH_SALT = "VTSMODELFPSALT";
    /// <summary>
    /// Added to each sampled drawable's value before it is turned into bytes, so a drawable with no
    /// sampled UVs and no parameters still gives a non-zero entry.
    /// </summary>
    private const float FLOAT_FINGERPRINT_DEFAULT = 1.0123f;
    /// <summary>
    /// Salt bytes are prepended to the input before hashing, so the result differs from a plain
    /// hash of the same bytes.
    /// </summary>
    private static readonly byte[] vFingerprintHashSalt = System.Text.Encoding.ASCII.GetBytes(VTS_MODEL_FP_HASH_SALT);

    //internal counter variables for debugging
    [SerializeField] private int totalFingerprintsDone = 0;
    /// <summary>
    /// Longest fingerprint time seen since Awake; it only ever grows and is reported in each log
    /// line.
    /// </summary>
    [SerializeField] private int maxTimeMilliseconds = 0;
    
    //internal list of all previously computed fingerprints (debug editor only)
    [SerializeField] private List<ModelFingerprint> previousFingerprints = new List<ModelFingerprint>();

    //settings
    private static readonly List<string> blockedFingerprints_Moc = new List<string>{ //FP is lower case
        "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"
    };
    
    //settings
    private static readonly List<string> blockedFingerprints_Robust = new List<string>{ //FP is lower case
        "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"
    };

    //settings
    private static bool doFingerprinting = true;
    /// <summary>
    /// Reset in Awake: always on in the editor, otherwise taken from config and off by default.
    /// </summary>
    private static bool printFingerprints = true;

    /// <summary>A struct that holds the resulting fingerprint variables.</summary>
    [Serializable]
    public struct ModelFingerprint {
        /// <summary>Relative path of the model (including the .vtube.json extension).</summary>
        public string Path;
        
        /// <summary>The time taken to calculate the fingerprints in milliseconds.</summary>
        public int TimeTakenMilliseconds;
        
        /// <summary>The total UV points in the model.</summary>
        public long TotalUVs;
        
        /// <summary>The amount of UV points calculated for the fingerprint.</summary>
        public long UsedUVs;
        
        /// <summary>If the fingerprint has completed successfully.</summary>
        public bool FingerprintSuccess; 

        /// <summary>The MOC fingerprint, based on the salted hash of the .moc3 model file. This is only usable for the actual MOC. 
        /// A single editor change will result in a completely different value.</summary>
        public string MocFingerprint;
        
        /// <summary>The model fingerprint (pretty robust - this will remain the same for editor changes).</summary>
        public string RobustFingerprint;
        
        /// <summary>If the fingerprint points to a model that has been blocked.</summary>
        public bool RestrictedFingerprint; 
        
        
        public ModelFingerprint(
            string path, 
            int timeTakenMilliseconds, 
            long totalUVs, 
            long usedUVs, 
            bool fingerprintSuccess, 
            bool restrictedFingerprint,
            string mocFingerprint,
            string robustFingerprint) {
            Path = path;
            // Time is kept at least 1 ms, so a zero or negative reading never shows up as "took 0
            // ms".
            TimeTakenMilliseconds = MathExtensions.ClampBetween(timeTakenMilliseconds, 1, int.MaxValue);
            TotalUVs = totalUVs;
            UsedUVs = usedUVs;
            FingerprintSuccess = fingerprintSuccess;
            RestrictedFingerprint = restrictedFingerprint;
            MocFingerprint = mocFingerprint;
            RobustFingerprint = robustFingerprint;
        }
    }
    
    
    
    private void Awake() {
        totalFingerprintsDone = 0;
        maxTimeMilliseconds = 0;
        previousFingerprints = new List<ModelFingerprint>();
        // Printing the raw fingerprints is an opt-in outside the editor.
        printFingerprints = Application.isEditor || ConfigManager.GetBool(ConfigManager.C_LOG_MODEL_FINGERPRINTS, false);
        
        InitializeSingleton(this);
    }

    private void Start() {
        
    }


    /// <summary>Calculates the model fingerprints for the given model.</summary>
    /// <param name="loadedModel">The loaded model that should be fingerprinted.</param>
    /// <returns>The resulting fingerprints.</returns>
    public static ModelFingerprint Fingerprint(Live2DModelLoadResult loadedModel) {
        // Instance() must already exist; its debug counters and history list are updated below.
        var instance = Instance();
        Debug.Log(LOG_TAG + " Calculating model fingerprints.");

        instance.totalFingerprintsDone++;
        
        //init fingerprint
        string modelPath = loadedModel == null || loadedModel.json == null || loadedModel.json.AssetPath == null ? 
            "NULL" : loadedModel.json.AssetPath.Trim();
        float startTimeRealtimeSinceStartup = Time.realtimeSinceStartup;
        // Starts as a failed, unrestricted result; every early return hands back this value with
        // FingerprintSuccess false and empty fingerprints.
        var finalFingerprint = new ModelFingerprint(modelPath, 1, 0, 0, false, false, string.Empty, string.Empty);

        //fingerprinting globally deactivated
        if (!doFingerprinting) {
            Debug.Log(LOG_TAG + " Fingerprinting deactivated globally. Skipping.");

            return finalFingerprint;
        }
        
        //check if we can calculate the fingerprint 
        if(loadedModel == null 
            || loadedModel.json == null 
            || loadedModel.model == null
            || loadedModel.json.AssetPath == null 
            || loadedModel.result != Live2DModelLoadResult.Live2DModelLoadResultState.Success) {
            Debug.LogError(LOG_TAG + " Failed to get Live2D model fingerprint: Model failed to load or model object is null.");
            return finalFingerprint;
        }
        
        //MOC fingerprint
            
        //just to be safe - access check on bytes
        byte[]  mocBytes = loadedModel.json.Moc3;
        // Fewer than 8 bytes is treated as an unusable MOC and ends fingerprinting without a
        // robust fingerprint either.
        if (mocBytes == null || mocBytes.Length < 8) {
            Debug.LogError(LOG_TAG + " Failed to get Live2D model fingerprint: invalid MOC bytes.");
            return finalFingerprint;
        }

        string mocFingerprint = hashBytesSaltedFP(mocBytes);
        // Stored lower case because the block lists are compared after TrimAndLower.
        finalFingerprint.MocFingerprint = mocFingerprint.TrimAndLower();
        
        //Robust fingerprint
        
        //a robust fingerprint that doesn't change even when the MOC gets changed in terms of VTube Studio editor settings.
        CubismDrawable[] drawables = loadedModel.model.Drawables;
        // A model without a parameter array counts as 0 parameters rather than failing.
        int paramCount = loadedModel.model.Parameters?.Length ?? 0;
        // Fixed 8-byte prefix, so a model with no drawables still hashes to a stable value.
        byte[] robustFpConstruct = { 255, 255, 255, 255, 255, 255, 255, 255 };
        long totalVertices = 0;
        long usedVertices = 0;
        int curIterCount = 0;
        if(drawables != null && drawables.Length != 0){
            foreach (CubismDrawable drawable in loadedModel.model.Drawables) {
                //for each drawable do some heavier calculations on UVs 
                //  might help us identify rigs that are the same, but with different textures/PSDs/extra duplicate drawables
                if(drawable != null && curIterCount % 14 == 0) {
                    Vector2[] drawVerts = drawable.VertexUvs;
                    float randomSeed = 0;
                    int uvForDrawableCount = 0;
                    if(drawVerts != null) {
                        foreach (Vector2 vert in drawVerts) {
                            totalVertices++;

                            //every x-th vertex slightly change the fingerprint
                            if(totalVertices % 18 == 0) {
                                randomSeed += vert.x + vert.y;
                                usedVertices += 1;
                                uvForDrawableCount++;
                            }
                        }
                    }
                    
                    // Each sampled drawable adds 4 bytes, one float. Example: 12 parameters, UV
                    // sum 3.5, 2 used UVs gives 1.0123 + 12 + 3.5 + 2 = 18.5123.
                    byte[] uv_bytes = BitConverter.GetBytes(
                        FLOAT_FINGERPRINT_DEFAULT + paramCount + randomSeed + uvForDrawableCount);
                    robustFpConstruct = ByteHelper.ConcatByteArray(robustFpConstruct, uv_bytes); 
                }
                curIterCount++;
            }
        }
        
        // Only UV coordinates, sampling counts and the parameter count feed this hash, so changes
        // that leave those alone keep the same value.
        string robustFingerprint = hashBytesSaltedFP(robustFpConstruct);
        finalFingerprint.RobustFingerprint = robustFingerprint.TrimAndLower();

        // Real time is used so the measurement is not affected by Time.timeScale.
        int timeTakenInMilliseconds = ((int)((Time.realtimeSinceStartup - startTimeRealtimeSinceStartup) * 1000f))
            .ClampBetween(1, int.MaxValue);

        int maxTime = instance.maxTimeMilliseconds;
        if (timeTakenInMilliseconds > maxTime) {
            maxTime = timeTakenInMilliseconds;
            instance.maxTimeMilliseconds = timeTakenInMilliseconds;
        }

        string OK_STR = " [OK]";
        string RESTRICTED_STR = " [Restricted]";
        
        Debug.Log(string.Format("{0} Done calculating model fingerprint. Took {1} millisecond{2}. ", LOG_TAG, timeTakenInMilliseconds, timeTakenInMilliseconds.Plural())+
                  string.Format("Longest fingerprinting time so far: {0} millisecond{1}.", maxTime, maxTime.Plural()));

        finalFingerprint.TimeTakenMilliseconds = timeTakenInMilliseconds;
        finalFingerprint.TotalUVs = totalVertices;
        finalFingerprint.UsedUVs = usedVertices;
        finalFingerprint.FingerprintSuccess = true;
        // Restriction is decided only after success, by the two list checks below; either match is
        // enough.
        finalFingerprint.RestrictedFingerprint = false;


        bool moc3Restricted = false;
        //check for moc3 fingerprint
        foreach (string restricted in blockedFingerprints_Moc) {
            if (restricted != null 
                && finalFingerprint.MocFingerprint != null 
                && restricted.TrimAndLower().EQ(finalFingerprint.MocFingerprint)) {
                finalFingerprint.RestrictedFingerprint = true;
                moc3Restricted = true;
                break;
            }
        }
        
        bool robustRestricted = false;
        //check for robust fingerprint
        foreach (string restricted in blockedFingerprints_Robust) {
            if (restricted != null 
                && finalFingerprint.RobustFingerprint != null
                && restricted.TrimAndLower().EQ(finalFingerprint.RobustFingerprint)) {
                finalFingerprint.RestrictedFingerprint = true;
                robustRestricted = true;
                break;
            }
        }


        //print local fingerprints
        if (printFingerprints) {
            Debug.Log(LOG_TAG+" Moc3 fingerprint: " + finalFingerprint.MocFingerprint + " " + (moc3Restricted ? RESTRICTED_STR : OK_STR));
            Debug.Log(LOG_TAG+" Robust fingerprint: " + finalFingerprint.RobustFingerprint + " " + (robustRestricted ? RESTRICTED_STR : OK_STR));
            Debug.Log(LOG_TAG+" Fingerprint restricted: " + StringHelper.YesNo(finalFingerprint.RestrictedFingerprint, false));
        }
        

        //editor only: add to log list
        if (Application.isEditor && Application.isPlaying) {
            instance.previousFingerprints.Add(finalFingerprint);
        }
        
        return finalFingerprint;
    }
    
    /// <summary>Hashes a given bytes array with a salt.</summary>
    /// <param name="mocBytes">The bytes array, usually the .moc3 file.</param>
    /// <returns>The salted hash, or 'INVALID' on failure.</returns>
    private static string hashBytesSaltedFP(byte[] mocBytes) {
        string hash = string.Empty;
        
        if (mocBytes != null) {
            try {
                
                byte[] saltedBytes = ByteHelper.ConcatByteArray(vFingerprintHashSalt, mocBytes);
                // Salt goes first, so the same bytes always give the same hash within this salt.
                hash = HashHelper.ComputeMD5Hash(saltedBytes).TrimAndLower();
            }
            catch { }
            //consistency check
            if (hash == null || hash.IsNullOrEmptyOrWhitespace() || hash.Length <= 1) {
                hash = "INVALID";
            }
        }

        return hash;
    }
}
