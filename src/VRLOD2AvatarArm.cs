/*
 * Poses the arms of a model whose bones sit under a Bip001 hierarchy, mapping root-relative
 * rotations given against another rest pose onto this model through per-bone offsets. Calls go
 * Init to find the bones, InitOffsetQ to compute offsets, then UpdateArm or LateUpdateArm for each
 * new set of arm data.
 */
using UnityEngine;

namespace AvatarPlayer
{
    public class VRLOD2AvatarArm : MonoBehaviour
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

        /// <summary>
        /// Offsets for the left and right upper arm and forearm, filled by InitOffsetQ.
        /// </summary>
        Quaternion lUQ, rUQ, lFQ, rFQ;

        public void Init(Transform root)
        {
            _root = root;
            m_body = transform.Find("Bip001");
            m_chest = m_body.Find("Bip001 Pelvis/Bip001 Spine/Bip001 Spine1");
            m_lClavicle = m_chest.Find("Bip001 L Clavicle");
            m_rClavicle = m_chest.Find("Bip001 R Clavicle");
            LUpperArm = m_lClavicle.Find("Bip001 L UpperArm");
            RUpperArm = m_rClavicle.Find("Bip001 R UpperArm");
            LForearm = LUpperArm.Find("Bip001 L Forearm");
            RForearm = RUpperArm.Find("Bip001 R Forearm");

        }

        /// <summary>
        /// Each offset is Inverse(origin) * target, so a data rotation r equal to the origin rest
        /// rotation becomes r * Inverse(r) * target = target: the origin rest pose maps onto this
        /// model's rest pose.
        /// </summary>
        public void InitOffsetQ(X3DAvatarArmData origin, X3DAvatarArmData target)
        {
            lUQ = Quaternion.Inverse(origin.LUpperArm_Rotation) * target.LUpperArm_Rotation;
            rUQ = Quaternion.Inverse(origin.RUpperArm_Rotation) * target.RUpperArm_Rotation;
            lFQ = Quaternion.Inverse(origin.LForeArm_Rotation) * target.LForeArm_Rotation;
            rFQ = Quaternion.Inverse(origin.RForeArm_Rotation) * target.RForeArm_Rotation;
        }

        public void UpdateArm(X3DAvatarArmData armData)
        {
            LUpperArm.rotation = _root.localToWorldMatrix.rotation * (armData.LUpperArm_Rotation * lUQ);
            RUpperArm.rotation = _root.localToWorldMatrix.rotation * (armData.RUpperArm_Rotation * rUQ);
            LForearm.rotation = _root.localToWorldMatrix.rotation * (armData.LForeArm_Rotation * lFQ);
            RForearm.rotation = _root.localToWorldMatrix.rotation * (armData.RForeArm_Rotation * rFQ);

            // After the offset pose, the forearms get an extra 90° roll about local x, negative on
            // the left and positive on the right; LateUpdateArm leaves this roll out.
            LForearm.Rotate(new Vector3(-90, 0, 0), Space.Self);
            RForearm.Rotate(new Vector3(90, 0, 0), Space.Self);
        }

        public void LateUpdateArm(X3DAvatarArmData armData)
        {
            LUpperArm.rotation = _root.localToWorldMatrix.rotation * (armData.LUpperArm_Rotation * lUQ);
            RUpperArm.rotation = _root.localToWorldMatrix.rotation * (armData.RUpperArm_Rotation * rUQ);
            LForearm.rotation = _root.localToWorldMatrix.rotation * (armData.LForeArm_Rotation * lFQ);
            RForearm.rotation = _root.localToWorldMatrix.rotation * (armData.RForeArm_Rotation * rFQ);
        }
    }
}
