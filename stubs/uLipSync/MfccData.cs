// Stand-in for uLipSync's MfccData and MfccCalibrationData: the MFCC samples recorded for one phoneme.
using System;
using System.Collections.Generic;

namespace uLipSync
{
    [Serializable]
    public partial class MfccCalibrationData
    {
        public float[] array;
    }

    [Serializable]
    public partial class MfccData
    {
        public string name;
        public List<MfccCalibrationData> mfccCalibrationDataList = new List<MfccCalibrationData>();

        public MfccData(string name)
        {
            this.name = name;
        }

        public void AddCalibrationData(float[] mfcc)
        {
            mfccCalibrationDataList.Add(new MfccCalibrationData { array = mfcc });
        }

        public void RemoveOldCalibrationData(int dataCount)
        {
            while (mfccCalibrationDataList.Count > dataCount)
            {
                mfccCalibrationDataList.RemoveAt(0);
            }
        }
    }
}
