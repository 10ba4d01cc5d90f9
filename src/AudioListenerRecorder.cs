/*
 * Captures the audio passing through this object's audio filter callback into a 16-bit PCM WAV
 * file, and tracks the recording in the UI and in player preferences. The record button toggles
 * between StartRecording and StopRecording. StartRecording picks a storage folder, opens the
 * stream and reserves a blank header. StopRecording fills in the header, closes the file and
 * registers it. While recOutput is true, OnAudioFilterRead hands each sample block to
 * ConvertAndWrite, which appends it after the header, and UpdateRecordTime reschedules itself once
 * a second to show the elapsed time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// recording a .WAV file from onAudioFilterRead()
// attach to an empty GameObject 

public class AudioListenerRecorder : MonoBehaviour
{
    public Button RecordButton;
    public GameObject ShowPathPanel;

    private Animator _showPathAnimator;
    private Text _pathText;
    private Text _recTimeText;

    /// <summary>
    /// True between StartRecording and StopRecording; it gates sample writing, the rescheduling of
    /// the time display, and whether the button's time text is shown.
    /// </summary>
    private bool recOutput;
    // header size for the .WAV file format
    private int headerSize = 44;

    // create buffer arrays

    // intData will store the converted to Int16 floats used to rescale float data to WAV			
    // bytesData will store data ready to write to .WAV file

    private short[] intData = new short[4096];
    private byte[] bytesData = new byte[4096];

    // 32767 is max value for short, using constant results in smaller code						
    // when re-scaling float values for .WAV 

    private int rescaleFactor = 32767;

    // declares filestream and byte array

    private FileStream fileStream;
    private byte[] byteArr = new byte[2];

    private string filename; 

    private string filepath;

    /// <summary>
    /// Seconds elapsed, shown as mm:ss and reset to zero each time recording starts.
    /// </summary>
    private int _recordTime;

    /// <summary>
    /// Held while a sample block is written on the audio thread and while StopRecording switches
    /// writing off, so that no block lands after the header is written or the stream is closed.
    /// </summary>
    private readonly object _writeLock = new object();

    void Start()
    {
        // Relies on the hierarchy: the first child of ShowPathPanel and of RecordButton must each
        // hold a Text, and this object's first child must hold an Animator.
        _pathText = ShowPathPanel.transform.GetChild(0).GetComponent<Text>();
        _recTimeText = RecordButton.transform.GetChild(0).GetComponent<Text>();
        _showPathAnimator = transform.GetChild(0).GetComponent<Animator>();

        RecordButton.onClick.AddListener(() =>
        {
            if (recOutput)
            {
                StopRecording();
            }
            else
            {
                StartRecording();
                // Reset before the first UpdateRecordTime call, which shows 00:00 and keeps
                // rescheduling itself because recOutput is already true. A call still pending from a
                // recording stopped within the last second is dropped, so only one chain runs.
                CancelInvoke("UpdateRecordTime");
                _recordTime = 0;
                UpdateRecordTime();
            }
            // Read after the toggle, so the time text is visible only while recording.
            _recTimeText.enabled = recOutput;
        });
    }

    private void UpdateRecordTime()
    {
        // Minutes and seconds from the counter, e.g. 75 gives 01:15.
        _recTimeText.text = $"{_recordTime/60:00}:{_recordTime%60:00}";
        _recordTime++;
        if (recOutput)
        {
            // Invoke by method name repeats this every second; once recOutput is false, the chain
            // ends at the next call.
            Invoke("UpdateRecordTime", 1);
        }
    }


    /// <summary>
    /// Start recording
    /// </summary>
    public void StartRecording()
    {
        filename = "Record" + DateTime.Now.ToString("_MM-dd-yy_hh-mm-ss") + ".wav";

filepath = Application.persistentDataPath + "/";

// These checks run in order and each overrides the last, so /sdcard/ wins when present, then
// /storage/sdcard0/, then /storage/extSdCard/, otherwise the persistent data path is used.
if (Directory.Exists("/storage/extSdCard/"))
{
    filepath = "/storage/extSdCard/";
}
if (Directory.Exists("/storage/sdcard0/"))
{
    filepath = "/storage/sdcard0/";
}
if(Directory.Exists("/sdcard/"))
{
    filepath = "/sdcard/";
}

filepath += "Drum Machine Beats/";

        if (!Directory.Exists(filepath))
        {
            Directory.CreateDirectory(filepath);
        }


        StartWriting(Path.Combine(filepath, filename));

        recOutput = true;
    }

    // sets up file stream

    void StartWriting(string name)
    {
        // FileMode.Create truncates any existing file with the same name.
        fileStream = new FileStream(name, FileMode.Create);

        // write zero bytes to filestream as palceholders for header until re-written at end of recording

        // Reserves the 44 header bytes so that samples start at offset 44; WriteHeader later seeks
        // back over them.
        for (int i = 0; i < headerSize; i++)
        { //preparing the header

            fileStream.WriteByte(0);
        }
    }

    // stops recording, writes .WAV header, closes file

    public void StopRecording() {

        // Guards against a second call, which would otherwise use a stream already set to null.
        if (recOutput)
        {
            // Waits for a block being written on the audio thread to finish.
            lock (_writeLock)
                recOutput = false;
            // WriteHeader needs the final file length, so it runs only after writing has been
            // switched off by the lock above.
            WriteHeader();
            SaveRecord();
            fileStream.Dispose();
            fileStream = null;

            Resources.UnloadUnusedAssets();

            Debug.Log(GC.GetTotalMemory(true) + "ALROut");
        }
    }
    

    /// <summary>
    /// Player Prefs
    /// </summary>
    void SaveRecord()
    {
        if(File.Exists(filepath + "temp.wav"))
        {
            File.Delete(filepath + "temp.wav");
        }
        // Takes the first free slot among the keys SavedSampleName_0 to SavedSampleName_99; if all
        // 100 are taken, nothing is registered and the save-path panel is not shown, though the
        // file stays on disk.
        for (int i = 0; i < 100; i++)
        {
            if (!PlayerPrefs.HasKey("SavedSampleName_" + i))
            {
                // SavedSampleNum counts registrations; GetInt yields 0 when the key is absent.
                PlayerPrefs.SetInt("SavedSampleNum", PlayerPrefs.GetInt("SavedSampleNum") + 1);
                string path = Path.Combine(filepath, filename);
                Debug.Log(path + ": ");

                ShowPathPanel.SetActive(true);
                _pathText.text = "Save path:\n" +  filepath;
                _showPathAnimator.SetTrigger("Play");
                PlayerPrefs.SetString("SavedSampleName_" + i, filename);
                PlayerPrefs.SetString("SavedSamplePath_" + i, path);
                
                break;
            }
        }
    }

    // use OnAudioFilterRead instead of Update() because its in sync with the audio			
    // data = received samples from the audio source attached to it			

    void OnAudioFilterRead(float[] data, int channels) {

        // taps into data that is being sent from audio source

        if (recOutput)
        {

            // need to convert to Int for WAV format and put into buffer array
            lock (_writeLock)
            {
                // StopRecording may have switched writing off while this thread waited.
                if (recOutput)
                    ConvertAndWrite(data);
            }
        }
    }

    // converts float data to Int16 [-32,768 to 32,767], puts it into the buffer and writes to the file

    void ConvertAndWrite(float[] dataSource) {

        intData = new Int16[dataSource.Length * 2];
        bytesData = new Byte[dataSource.Length * 2];
        // Each sample is clamped to ±0.95, scaled and truncated, e.g. 0.5 becomes 16383 and 1.2
        // becomes 31128, and each short's two bytes go to offset i*2.
        for (int i = 0; i < dataSource.Length; i++) {

            // to force floating point calculation use float literal

            intData[i]=(Int16)(Mathf.Clamp(dataSource[i],-0.95f,0.95f) * rescaleFactor);
            
            byteArr = BitConverter.GetBytes(intData[i]);
            byteArr.CopyTo(bytesData, i * 2);
        }
        // Appends at the current stream position, right after the reserved header or the previous
        // block.
        fileStream.Write(bytesData, 0, bytesData.Length);
    }

    // writes .WAV header at the end

    void WriteHeader() {

        // Rewinds to overwrite the 44 placeholder bytes; the file length at this point already
        // includes all sample data.
        fileStream.Seek(0, SeekOrigin.Begin);

        // ChunkID, contains letters "RIFF" in ASCII form
        byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
        fileStream.Write(riff, 0, 4);

        // ChunkSize, 36 + SubChunk2Size, or more precisesly: 4 + (8 + SubChunk1Size) + (8 + SubChunk2Size)
        // This is the size of the rest of the chunk following this number.
        byte[] chunkSize = BitConverter.GetBytes(fileStream.Length - 8);
        // Writes the first four of the eight bytes that GetBytes returns for the long length.
        fileStream.Write(chunkSize, 0, 4);

        // Format, contains letters "WAVE" 
        byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
        fileStream.Write(wave, 0, 4);

        // Subchunk1ID, contains letters "fmt "
        byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
        fileStream.Write(fmt, 0, 4);

        // Subchunk1Size, 16 for PCM.  This is the size of therest of the Subchunk which follows this number.
        byte[] subChunk1 = BitConverter.GetBytes(16);
        fileStream.Write(subChunk1, 0, 4);

        // AudioFormat, PCM = 1 (i.e. Linear quantization) Values other than 1 indicate some form of compression.
        UInt16 two = 2;
        UInt16 one = 1;

        byte[] audioFormat = BitConverter.GetBytes(one);
        fileStream.Write(audioFormat, 0, 2);

        // NumChannels, Mono = 1, Stereo = 2, etc.
        byte[] numChannels = BitConverter.GetBytes(two);
        // The header declares two channels at 16 bits, so the byte rate is the sample rate times 4
        // (e.g. 44100 gives 176400) and the block align is 4.
        fileStream.Write(numChannels, 0, 2);

        // SampleRate, 8000, 44100, etc.
        byte[] sampleRate = BitConverter.GetBytes(AudioSettings.outputSampleRate);
        fileStream.Write(sampleRate, 0, 4);

        // ByteRate == SampleRate * NumChannels * BitsPerSample/8
        byte[] byteRate = BitConverter.GetBytes(AudioSettings.outputSampleRate * 4);
        fileStream.Write(byteRate, 0, 4);

        // BlockAlign == NumChannels * BitsPerSample/8
        // The number of bytes for one sample including all channels.
        UInt16 blockAlign = 4;
        byte[] bytesBlockAlign = BitConverter.GetBytes(blockAlign);
        fileStream.Write(bytesBlockAlign, 0, 2);

        // BitsPerSample, 8 bits = 8, 16 bits = 16, etc.
        UInt16 bits = 16;
        byte[] bytesBits = BitConverter.GetBytes(bits);
        fileStream.Write(bytesBits, 0, 2);

        // Subchunk2ID, contains letters "data"
        byte[] dataString = System.Text.Encoding.UTF8.GetBytes("data");
        fileStream.Write(dataString, 0, 4);

        // Subchunk2Size, == NumSamples * NumChannels * BitsPerSample/8 This is the number of bytes in the data.
        // You can also think of this as the size of the read of the subchunk following this number.
        byte[] subChunk2 = BitConverter.GetBytes(fileStream.Length - headerSize);
        // The data size is everything after the header, e.g. a 176444-byte file gives 176400.
        fileStream.Write(subChunk2, 0, 4);

        fileStream.Close();
    }
}
