/*
 * Applies arm poses: Awake finds both arm chains under this object's body_JNT/chest_JNT, and
 * UpdateArm copies the four upper-arm and forearm rotations from a frame as local rotations.
 */
using UnityEngine;

namespace AvatarPlayer
{
    public class X3DAvatarArm : MonoBehaviour
    {
        private Transform m_body;
        private Transform m_chest;

        private Transform m_lClavicle;
        private Transform m_rClavicle;
        private Transform m_lUpperArm;
        private Transform m_rUpperArm;
        private Transform m_lForearm;
        private Transform m_rForearm;

        private void Awake()
        {
            // Unity calls Awake during AddComponent on an active object, so the joints are
            // resolved before the first UpdateArm.
            m_body = transform.Find("body_JNT");
            m_chest = m_body.Find("chest_JNT");
            m_lClavicle = m_chest.Find("Bip001 L Clavicle");
            m_rClavicle = m_chest.Find("Bip001 R Clavicle");
            m_lUpperArm = m_lClavicle.Find("Bip001 L UpperArm");
            m_rUpperArm = m_rClavicle.Find("Bip001 R UpperArm");
            m_lForearm = m_lUpperArm.Find("Bip001 L Forearm");
            m_rForearm = m_rUpperArm.Find("Bip001 R Forearm");
        }

        public void UpdateArm(X3DAvatarArmData armData)
        {
            // The clavicles are not written here; armData must be non-null.
            m_lUpperArm.localRotation = armData.LUpperArm_Rotation;
            m_rUpperArm.localRotation = armData.RUpperArm_Rotation;
            m_lForearm.localRotation = armData.LForeArm_Rotation;
            m_rForearm.localRotation = armData.RForeArm_Rotation;
        }
    }
}
