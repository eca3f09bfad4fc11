/*
 * Adapter registered under Const.X3D that poses a rig from JSON frames. Initialize locates the
 * spine and head joints under the root, attaches hand components and an arm component, and records
 * a body height offset; ApplyData parses each frame with JsonUtility and applies body, arm, hand
 * and facial data in that order. Most incoming rotations are expressed relative to root_JNT and
 * converted to world space through its current rotation, so the body step, which can change
 * root_JNT, runs before the hands.
 */
using System;
using UnityEngine;

namespace AvatarPlayer
{
    [AvatarFlag(Const.X3D)]
    public class X3DAvatarAdaptX3DData : X3DAvatarAdaptBase
    {

        public override string Version { get; } = "v1.0.0";

        public override string AvatarDataType { get; } = Const.X3D;

        private Vector3 _rootOffset = new Vector3(0, 1.7f, 0);
        
        private Transform m_headModel;
        private VRAvatarHand m_lHand;
        private VRAvatarHand m_rHand;
        private VRAvatarArm m_arm;

        private Transform root_JNT;
        private Transform body_JNT;
        private Transform chest_JNT;
        private Transform neckBase_JNT;
        private Transform neck_JNT;
        private Transform head_JNT;

        private SkinnedMeshRenderer headMesh;

        private Vector3 _originBodyForward;
        private float _bodyOffset;

        public override void Initialize(GameObject root)
        {
            base.Initialize(root);
            InitBones();
        }

        public override void ApplyData(string data)
        {
            // Null or empty text is ignored, leaving the pose from the previous frame in place.
            if (!string.IsNullOrEmpty(data))
            {
                X3DAvatarData avatarData = JsonUtility.FromJson<X3DAvatarData>(data);
                if (avatarData != null)
                {
                    ApplyAvatarData(avatarData);
                }
            }
        }

        public override void Uninitialize()
        {
            
        }
        
        /// <summary>
        /// 初始化角色数据
        /// </summary>
        private void InitBones()
        {
            m_headModel = _root.transform.Find("head");
            
            // Each Find builds on the previous result, so a rig without this chain of names fails
            // here at Initialize with a null reference rather than during a frame.
            root_JNT = _root.transform.Find("avatar_rig_GRP/root_JNT");
            body_JNT = root_JNT.Find("body_JNT");
            chest_JNT = body_JNT.Find("chest_JNT");
            neckBase_JNT = chest_JNT.Find("neckBase_JNT");
            neck_JNT = neckBase_JNT.Find("neck_JNT");
            head_JNT = _root.transform.Find("avatar_rig_GRP/head_JNT");

            m_lHand = chest_JNT.Find("Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm/L_Hand_End").gameObject.AddComponent<VRAvatarHand>();
            // Both hands get root_JNT as their reference, so their rest data and incoming finger
            // rotations are in root_JNT's frame, the same frame the wrist anchors use.
            m_lHand.Init(root_JNT, true);
            m_rHand = chest_JNT.Find("Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm/R_Hand_End").gameObject.AddComponent<VRAvatarHand>();
            m_rHand.Init(root_JNT, false);

            m_arm = root_JNT.gameObject.AddComponent<VRAvatarArm>();
            m_arm.Init(root_JNT);

            headMesh = _root.transform.Find("head").GetComponent<SkinnedMeshRenderer>();
            
            _originBodyForward = body_JNT.forward;
            
            // Example: if body_JNT starts at local y 1.0, _bodyOffset is 1.8, and an incoming body
            // LocalPos of (0, -0.5, 0) places it at local (0, 1.3, 0).
            _bodyOffset = body_JNT.localPosition.y + 0.8f;
        }
        
        public void ApplyAvatarData(X3DAvatarData data)
        {
            if (data != null)
            {
                // Body goes first because it can change root_JNT, whose rotation the hand step
                // reads.
                ApplyBodyData(data.BodyData);
                ApplyArmData(data.ArmData);
                ApplyHandData(data.HandData);
                ApplyExpressivData(data.ExpressivData);
            }
        }
        
        public void ApplyArmData(X3DAvatarArmData data)
        {
            if (data != null)
            {
                m_arm.UpdateArm(data);
            }
        }
        
        public void ApplyBodyData(X3DAvatarBodyData data)
        {
            if (data.BodyBoneList != null)
            {
                // Names outside the six joints leave t null and are skipped; only body_JNT takes a
                // position.
                foreach (var bone in data.BodyBoneList)
                {
                    Transform t = null;
                    switch (bone.Name)
                    {
                        case "root_JNT":
                            t = root_JNT;
                            break;
                        case "body_JNT":
                            t = body_JNT;
                            break;
                        case "chest_JNT":
                            t = chest_JNT;
                            break;
                        case "neckBase_JNT":
                            t = neckBase_JNT;
                            break;
                        case "neck_JNT":
                            t = neck_JNT;
                            break;
                        case "head_JNT":
                            t = head_JNT;
                            break;
                        default:
                            break;
                    }

                    if (t)
                    {
                        if (bone.Name == "body_JNT")
                            t.localPosition = bone.LocalPos + Vector3.up * _bodyOffset;
                        if (bone.Name == "root_JNT")
                            t.localRotation = bone.LocalRotation;
                        else
                            t.rotation = root_JNT.localToWorldMatrix.rotation * bone.LocalRotation;
                    }
                }
            }
        }
        
        /// <summary>
        /// A missing anchor, which the parser fills with an all-zero rotation, resets that hand to
        /// its rest pose. An anchor with a null bone list moves the wrist and leaves the fingers as
        /// they are.
        /// </summary>
        public void ApplyHandData(X3DAvatarHandData data)
        {
            // Equals compares components exactly against the all-zero quaternion, so only an
            // untouched value counts as missing.
            if (data.RightHandAnchor != null && !data.RightHandAnchor.LocalRotation.Equals(new Quaternion()))
            {
                // The wrist is turned before its fingers because the fingers then receive world
                // rotations; turning it afterwards would carry them along.
                m_rHand.transform.rotation = root_JNT.localToWorldMatrix.rotation * data.RightHandAnchor.LocalRotation;
                m_rHand.UpdateHand(data.RightHandBoneList);
            }
            else
            {
                m_rHand.ResetHand();
            }
            
            if (data.LeftHandAnchor != null && !data.LeftHandAnchor.LocalRotation.Equals(new Quaternion()))
            {
                m_lHand.transform.rotation = root_JNT.localToWorldMatrix.rotation* data.LeftHandAnchor.LocalRotation;
                m_lHand.UpdateHand(data.LeftHandBoneList);
            }
            else
            {
                m_lHand.ResetHand();
            }
        }

        public void ApplyExpressivData(X3DAvatarExpressivData data)
        {
            //驱动嘴部表情。
            if (data.HeadBlendShapeParam != null)
            {
                foreach (var it in  data.HeadBlendShapeParam)
                {
                    // Index addresses the head mesh's blend shapes directly; no name lookup or
                    // range check is made here.
                    headMesh.SetBlendShapeWeight(it.Index, it.Weight);
                }
            }
        }
    }
}
