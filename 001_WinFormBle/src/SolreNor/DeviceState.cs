/*
 * Enumerations for the device protocol: high-level commands, numeric frame IDs and option codes
 * for streaming and ECG filter settings. In fp_id_t, IDs 0x00–0x0f sit below FP_ID_BEGIN (0x80),
 * and the remaining IDs lie from 0x80 up to FP_ID_END (0xf3). Each opt_*_t enum numbers its
 * members implicitly from zero. Its *_LAST member therefore equals the number of options before
 * it.
 */
using System.Text;  // For Encoding
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace SolreNor
{
    public enum DeviceCommand
    {
        StartStream,
        SetFilterBSF,
        SetFilterHPF,
        SetFilterLPF,
        SetFilterCascade,
        SetDeviceTime,
        GetFilesList,
        DeleteFiles,
        DeleteFile,
        /// <summary>
        /// UndefCommand is the last member, so its value (9) equals the count of the nine commands
        /// before it.
        /// </summary>
        UndefCommand
    }

    public enum fp_id_t
    {
        FP_ID_SET_STREAM = 0x00,
        FP_ID_SET_TIME = 0x01,
        FP_ID_GET_FILES_LIST = 0x02,
        FP_ID_CANCEL_FILES_LIST = 0x03,
        FP_ID_GET_FILE_CONTENTS = 0x04,
        FP_ID_CANCEL_FILE_CONTENTS = 0x05,
        FP_ID_DELETE_FILE = 0x06,
        FP_ID_DELETE_ALL_FILES = 0x07,
        FP_ID_SET_CFG_ADC = 0x08,
        FP_ID_GET_CFG_ADC = 0x09,
        FP_ID_SET_CFG_GYR = 0x0a,
        FP_ID_GET_CFG_GYR = 0x0b,
        FP_ID_SET_ECG_HPF = 0x0c,
        FP_ID_SET_ECG_LPF = 0x0d,
        FP_ID_SET_ECG_BSF = 0x0e,
        FP_ID_SET_ECG_LPF_CASC = 0x0f,
        /// <summary>
        /// FP_ID_BEGIN and FP_ID_END are ordinary members, so a range check against them also
        /// accepts these two values themselves.
        /// </summary>
        FP_ID_BEGIN = 0x80,
        FP_ID_ECG_DATA = 0x81,
        FP_ID_RSP_DATA = 0x82,
        FP_ID_ACL_DATA = 0x83,
        FP_ID_GYR_DATA = 0x84,
        FP_ID_CFG_ADC = 0x85,
        FP_ID_CFG_GYR = 0x86,
        FP_ID_IC_ERRORS = 0x87,
        FP_ID_GAUGE_DATA = 0x88,
        FP_ID_FILE_NAME_SIZE = 0x89,
        FP_ID_FILES_LIST_BEGIN = 0x8a,
        FP_ID_FILES_NUM = 0x8b,
        FP_ID_FILES_LIST_END = 0x8c,
        FP_ID_FILE_CONTENTS_BEGIN = 0x8d,
        FP_ID_FILE_CONTENTS = 0x8e,
        FP_ID_FILE_CONTENTS_END = 0x8f,
        FP_ID_RR_DATA = 0xf0,
        FP_ID_POS_DATA_1 = 0xf1,
        FP_ID_POS_DATA_2 = 0xf2,
        FP_ID_END = 0xf3
    }

    enum opt_stream_t
    {
        OPT_STREAM_OFF,
        OPT_STREAM_ECG,
        OPT_STREAM_RSP,
        OPT_STREAM_ACL,
        OPT_STREAM_GYR,
        /// <summary>
        /// OPT_STREAM_LAST is 5: OFF through GYR take the values 0 to 4.
        /// </summary>
        OPT_STREAM_LAST
    }

    enum opt_ecg_hpf_t
    {
        OPT_ECG_HPF_OFF,
        OPT_ECG_HPF_0p25_HZ,
        OPT_ECG_HPF_1_HZ,
        OPT_ECG_HPF_5_HZ,
        OPT_ECG_HPF_LAST
    }

    enum opt_ecg_lpf_t
    {
        OPT_ECG_LPF_OFF,
        OPT_ECG_LPF_40_HZ,
        OPT_ECG_LPF_25_HZ,
        OPT_ECG_LPF_15_HZ,
        OPT_ECG_LPF_LAST
    }

    enum opt_ecg_bsf_t
    {
        OPT_ECG_BSF_OFF,
        OPT_ECG_BSF_50_HZ,
        OPT_ECG_BSF_60_HZ,
        OPT_ECG_BSF_LAST
    }

    /// <summary>
    /// Unlike the other option enums, this one has no _LAST member; OFF is 0 and ON is 1.
    /// </summary>
    enum opt_ecg_bsf_x_t
    {
        OPT_ECG_BSF_X_OFF,
        OPT_ECG_BSF_X_ON
    }

    enum opt_ecg_lpf_casc_t
    {
        OPT_ECG_LPF_CASC_1X,
        OPT_ECG_LPF_CASC_2X,
        OPT_ECG_LPF_CASC_3X,
        OPT_ECG_LPF_CASC_LAST
    }
}
