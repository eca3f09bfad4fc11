/*
 * Poses both upper arms and forearms straight from root-relative rotations, with no per-bone
 * offset. Init must run first: it stores the root and finds the four arm bones along a fixed path
 * starting at body_JNT under this object.
 */
using UnityEngine;

namespace AvatarPlayer
{
    public class VRAvatarArm : MonoBehaviour
    {
        Transform _root;
        Transform m_body;
        Transform m_chest;
        Transform m_lClavicle;
        Transform m_rClavicle;
        public Transform LUpperArm;
        public Transform RUpperArm;
        public Transform LForearm;
        public Transform RForearm;

        public void Init(Transform root)
        {
            _root = root;

            m_body = transform.Find("body_JNT");
            m_chest = m_body.Find("chest_JNT");
            m_lClavicle = m_chest.Find("Bip001 L Clavicle");
            m_rClavicle = m_chest.Find("Bip001 R Clavicle");
            LUpperArm = m_lClavicle.Find("Bip001 L UpperArm");
            RUpperArm = m_rClavicle.Find("Bip001 R UpperArm");
            LForearm = LUpperArm.Find("Bip001 L Forearm");
            RForearm = RUpperArm.Find("Bip001 R Forearm");
        }

        public virtual void UpdateArm(X3DAvatarArmData armData)
        {
            // Upper arms go before forearms, because rotating a parent afterwards would carry its
            // forearm away from the rotation just written.
            LUpperArm.rotation = _root.localToWorldMatrix.rotation * armData.LUpperArm_Rotation;
            RUpperArm.rotation = _root.localToWorldMatrix.rotation * armData.RUpperArm_Rotation;
            LForearm.rotation = _root.localToWorldMatrix.rotation * armData.LForeArm_Rotation;
            RForearm.rotation = _root.localToWorldMatrix.rotation * armData.RForeArm_Rotation;
        }
    }
}
