/*
 * Extends the AxVideoCap control with a camera id, location, name, format and a second-camera
 * flag. All five are given to the constructor and can be changed afterwards through matching
 * properties. The class adds no behaviour of its own to the control.
 */
namespace PelviRio
{
    using System.Windows.Forms;
    using AxVIDEOCAPLib;

    class RemoteCam : AxVideoCap
    { 
          private long m_id;
          private string m_cameraLoc = "";
          private string m_cameraName = "";
          private string m_cameraFormat = "";
          private bool m_secondCamera = false;

          /// <summary>
          /// The base control's parameterless constructor runs first; these assignments only store
          /// values and do not configure the control.
          /// </summary>
          public RemoteCam(long id, string cameraLoc, string cameraName, string cameraFormat, bool secondCamera)           
          {
              m_id = id;
              m_cameraLoc = cameraLoc;
              m_cameraName = cameraName;
              m_cameraFormat = cameraFormat;
              m_secondCamera = secondCamera;
          }

          public long id
          {
              get { return m_id; }
              set { m_id = value; }
          }

          public string cameraLoc
          {
              get { return m_cameraLoc; }
              set { m_cameraLoc = value; }
          }

          public string cameraName
          {
              get { return m_cameraName; }
              set { m_cameraName = value; }
          }

          public string cameraFormat
          {
              get { return m_cameraFormat; }
              set { m_cameraFormat = value; }
          }

          public bool secondCamera
        {
              get { return m_secondCamera; }
              set { m_secondCamera = value; }
          }
    }
}
