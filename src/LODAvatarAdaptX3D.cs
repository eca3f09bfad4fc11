/*
 * Drives a Bip001-rigged avatar from JSON frames of body, arm, hand and face data whose rotations
 * are given against a reference rest pose. Initialize finds the bones, adds a VRLOD2AvatarArm and
 * two VRLOD2AvatarHand components, then loads two JSON rest-pose configs and stores per bone the
 * offset Inverse(reference rest) * model rest. Incoming root-relative rotations are multiplied by
 * these offsets, so the reference rest pose lands on this model's rest pose. ApplyData parses each
 * frame and, once the Animator has run for six seconds and hand data is present, turns the
 * Animator off and writes the frame onto bones and head blend shapes.
 */
using System.Collections.Generic;
using System.IO;
using NDAssertFileUtil;
using UnityEngine;

namespace AvatarPlayer
{
    [AvatarFlag(Const.X3D)]
    public class LODAvatarAdaptX3D : LODAvatarAdaptBase
    {
        public override string Version { get; } = "v1.0.0";
        public override string AvatarDataType { get; } = Const.X3D;

        Animator _animator;

        VRLOD2AvatarHand m_lHand;
        VRLOD2AvatarHand m_rHand;
        VRLOD2AvatarArm m_arm;

        Transform avatarRoot;

        Transform root_JNT;
        Transform body_JNT;
        Transform chest_JNT;
        Transform neckBase_JNT;
        Transform neck_JNT;
        Transform head_JNT;

        SkinnedMeshRenderer headMesh;

        Transform _lForearmTwisController;
        Transform _lFTwisTemp;

        Transform _rForearmTwisController;
        Transform _rFTwisTemp;

        Vector3 _originBodyForward;
        float _bodyOffset;

        /// <summary>
        /// Static and shared by every instance: maps incoming expression indexes to head-mesh blend
        /// shape indexes, filled by the first Initialize.
        /// </summary>
        static Dictionary<int, int> X3DTOLOD_ExpressiveDic = new Dictionary<int, int>();

        Vector3 _rootOffset = new Vector3(0, 1.7f, 0);

        /// <summary>
        /// Time of the last Initialize; ApplyData waits six seconds past it before taking over from
        /// the Animator.
        /// </summary>
        float _realTime = Time.realtimeSinceStartup;


        X3DAvatarData _avatarData;
        string jsonStr;

        /// <summary>
        /// Body and neck offsets, each Inverse(reference rest) * model rest, set by InitConfig for
        /// bones named in both configs.
        /// </summary>
        Quaternion bodyOffsetQ;
        Quaternion chestOffsetQ;
        Quaternion neckBaseOffsetQ;
        Quaternion neckOffsetQ;

        /// <summary>
        /// Hand anchor offsets built the same way from the two configs' anchor rotations.
        /// </summary>
        Quaternion lHandAnchorOffsetQ;
        Quaternion rHandAnchorOffsetQ;
        Quaternion rHandStandard;
        Quaternion lHandStandard;
        public override void Initialize(GameObject root)
        {
            if (root)
            {
                avatarRoot = root.transform;
                _animator = root.GetComponentInChildren<Animator>();
                // InitBones must run before InitConfig, which feeds offsets into the arm and hand
                // components that InitBones creates.
                InitBones();
                InitConfig();

                // Filled only while empty, so later instances reuse the map instead of adding keys
                // again, which Dictionary.Add would reject with an exception.
                if (X3DTOLOD_ExpressiveDic.Count == 0)
                {
                    X3DTOLOD_ExpressiveDic.Add(0, 0);//FACE_GRIMACE_FROWN_EYE_OPEN
                    X3DTOLOD_ExpressiveDic.Add(1, 10);//FACE_GRIMACE_SURPRISED_LID_UPPER
                    X3DTOLOD_ExpressiveDic.Add(3, 6);
                    X3DTOLOD_ExpressiveDic.Add(4, 4);
                    X3DTOLOD_ExpressiveDic.Add(5, 11);
                    X3DTOLOD_ExpressiveDic.Add(7, 2);
                    X3DTOLOD_ExpressiveDic.Add(8, 12);
                    X3DTOLOD_ExpressiveDic.Add(9, 49);
                    X3DTOLOD_ExpressiveDic.Add(10, 29);
                    X3DTOLOD_ExpressiveDic.Add(11, 5);
                    X3DTOLOD_ExpressiveDic.Add(16, 8);
                    X3DTOLOD_ExpressiveDic.Add(17, 13);
                    X3DTOLOD_ExpressiveDic.Add(18, 14);
                    X3DTOLOD_ExpressiveDic.Add(20, 1);
                    X3DTOLOD_ExpressiveDic.Add(21, 9);
                    X3DTOLOD_ExpressiveDic.Add(22, 7);//FACE_GRIMACE_FROWN_TOP
                    X3DTOLOD_ExpressiveDic.Add(23, 3);

                }

                _realTime = Time.realtimeSinceStartup;
            }
        }

        private void InitConfig()
        {
            // The first config holds this model's rest pose and is the target; the second holds
            // the reference rest pose and is the origin of every offset.
            X3DAvatarData data = LoadConfig<X3DAvatarData>("YearEndSummaryApp/Commonality/AvatarConfig/LODAvatar.json");
            X3DAvatarData oculusData = LoadConfig<X3DAvatarData>("YearEndSummaryApp/Commonality/AvatarConfig/OculusAvatar.json");

            /// 大臂偏移
            m_arm.InitOffsetQ(oculusData.ArmData, data.ArmData);

            /// 体偏移
            /// 初始化身体偏移四元数
            foreach (X3DAvatarTransform item in oculusData.BodyData.BodyBoneList)
            {
                // Each matched model entry is removed after use, so a name repeated in the
                // reference list pairs with the next model entry of that name; names outside the
                // switch are matched and removed but set nothing.
                X3DAvatarTransform one = data.BodyData.BodyBoneList.Find(tItem => tItem.Name == item.Name);

                if (one != null)
                {
                    switch (item.Name)
                    {
                        case "body_JNT": bodyOffsetQ = Quaternion.Inverse(item.LocalRotation) * one.LocalRotation; break;
                        case "chest_JNT": chestOffsetQ = Quaternion.Inverse(item.LocalRotation) * one.LocalRotation; break;
                        case "neckBase_JNT": neckBaseOffsetQ = Quaternion.Inverse(item.LocalRotation) * one.LocalRotation; break;
                        case "neck_JNT": neckOffsetQ = Quaternion.Inverse(item.LocalRotation) * one.LocalRotation; break;
                    }
                    data.BodyData.BodyBoneList.Remove(one);
                }
            }
            /// 手偏移


            lHandStandard = data.HandData.LeftHandAnchor.LocalRotation;
            rHandStandard = data.HandData.RightHandAnchor.LocalRotation;

            lHandAnchorOffsetQ = Quaternion.Inverse(oculusData.HandData.LeftHandAnchor.LocalRotation) * data.HandData.LeftHandAnchor.LocalRotation;
            rHandAnchorOffsetQ = Quaternion.Inverse(oculusData.HandData.RightHandAnchor.LocalRotation) * data.HandData.RightHandAnchor.LocalRotation;

            // InitOffsetQDic removes the entries it pairs from the model config's hand lists.
            m_lHand.InitOffsetQDic(oculusData.HandData.LeftHandBoneList, data.HandData.LeftHandBoneList);
            m_rHand.InitOffsetQDic(oculusData.HandData.RightHandBoneList, data.HandData.RightHandBoneList);

        }

        private void InitBones()
        {
            // Bones are found by fixed names and paths, so this only works on avatars with this
            // exact hierarchy under the root.
            root_JNT = avatarRoot.Find("Bip_root");
            body_JNT = root_JNT.Find("Bip001");
            chest_JNT = body_JNT.Find("Bip001 Pelvis/" + "Bip001 Spine/" + "Bip001 Spine1");
            neckBase_JNT = chest_JNT.Find("Bip001 Neck");
            neck_JNT = neckBase_JNT.Find("Bip001 Head");
            head_JNT = neck_JNT.Find("Adjust_Head_root");

            // A hand component goes on each Bip001 hand bone; Init gets root_JNT so finger
            // rotations are read and written relative to it.
            m_lHand = chest_JNT.Find("Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm/Bip001 L Hand").gameObject.AddComponent<VRLOD2AvatarHand>();
            _lForearmTwisController = m_lHand.transform.parent.Find("Bip001 L ForearmTwisController");
            m_lHand.Init(root_JNT, true);

            m_rHand = chest_JNT.Find("Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm/Bip001 R Hand").gameObject.AddComponent<VRLOD2AvatarHand>();
            _rForearmTwisController = m_rHand.transform.parent.Find("Bip001 R ForearmTwisController");
            m_rHand.Init(root_JNT, false);

            // The arm component sits on root_JNT and searches from there, along the same Bip001
            // path used above.
            m_arm = root_JNT.gameObject.AddComponent<VRLOD2AvatarArm>();
            m_arm.Init(root_JNT);

            headMesh = avatarRoot.Find("head").GetComponent<SkinnedMeshRenderer>();


            // Temp objects are parented to each hand with the twist controller's position and
            // rotation, so they turn with the hand and AjustTwisController can measure the hand's
            // roll against the forearm.
            _lFTwisTemp = new GameObject("L ForearmTwisController Temp").transform;
            _lFTwisTemp.SetParent(m_lHand.transform);
            _lFTwisTemp.position = _lForearmTwisController.position;
            _lFTwisTemp.rotation = _lForearmTwisController.rotation;

            _rFTwisTemp = new GameObject("R ForearmTwisController Temp").transform;
            _rFTwisTemp.SetParent(m_rHand.transform);
            _rFTwisTemp.position = _rForearmTwisController.position;
            _rFTwisTemp.rotation = _rForearmTwisController.rotation;


            _originBodyForward = body_JNT.forward;
            _bodyOffset = body_JNT.localPosition.y + 0.8f;
        }

        public override void ApplyData(string data)
        {

            _avatarData = JsonUtility.FromJson<X3DAvatarData>(data);

            // The Animator is turned off only more than six seconds after Initialize and only when
            // a hand list holds more than one entry; any other frame turns it back on. Example: at
            // 4 s, or with one entry per hand, the Animator keeps or regains control.
            if (_animator != null && Time.realtimeSinceStartup - _realTime > 6 && _avatarData != null && (_avatarData.HandData.LeftHandBoneList.Count > 1 || _avatarData.HandData.RightHandBoneList.Count > 1))
            {
                if (_animator.enabled)
                    _animator.enabled = false;
            }
            else if (_animator != null && !_animator.enabled)
            {
                _animator.enabled = true;
            }


            // Bones are written only while the Animator is disabled; with no Animator found,
            // nothing is ever applied.
            if (_animator != null && !_animator.enabled && _avatarData != null)
            {
                ApplyAvatarData(_avatarData);
            }
        }

        /// <summary>
        /// Arms are posed before hands: the hands' world rotations and the twist controllers, which
        /// sit under the forearms, would otherwise be moved by a later forearm rotation.
        /// </summary>
        public void ApplyAvatarData(X3DAvatarData data)
        {
            ApplyBodyData(data.BodyData);
            ApplyArmData(data.ArmData);
            ApplyHandData(data.HandData);
            ApplyExpressivData(data.ExpressivData);
        }

        /// <summary>
        /// Of the listed names, only neckBase_JNT and neck_JNT receive rotations; each is the
        /// data's root-relative rotation times its offset, turned into world space by root_JNT's
        /// rotation.
        /// </summary>
        public void ApplyBodyData(X3DAvatarBodyData data)
        {
            if (data.BodyBoneList != null)
            {
                foreach (X3DAvatarTransform item in data.BodyBoneList)
                {
                    Transform itemTrans = null;
                    switch (item.Name)
                    {
                        case "root_JNT":
                            itemTrans = root_JNT;
                            break;
                        case "body_JNT":
                            break;
                        case "chest_JNT":
                            break;
                        case "neckBase_JNT":
                            itemTrans = neckBase_JNT;
                            neckBase_JNT.rotation = root_JNT.localToWorldMatrix.rotation * (item.LocalRotation * neckBaseOffsetQ);
                            break;
                        case "neck_JNT":
                            itemTrans = neck_JNT;
                            neck_JNT.rotation = root_JNT.localToWorldMatrix.rotation * (item.LocalRotation * neckOffsetQ);
                            break;
                        case "head_JNT":
                            itemTrans = head_JNT;
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// A null arm section leaves the arms as they are.
        /// </summary>
        public void ApplyArmData(X3DAvatarArmData data)
        {
            if (data != null)
            {
                m_arm.UpdateArm(data);
            }
        }

        /// <summary>
        /// A null anchor, or one with the all-zero rotation of a missing one, puts the hand back in
        /// its rest pose and resets its local rotation.
        /// </summary>
        public void ApplyHandData(X3DAvatarHandData data)
        {
            /// 朝向系数
            Quaternion forwardQ = Quaternion.FromToRotation(_originBodyForward, body_JNT.forward);

            // The hand is rotated first, then its forearm twist is recomputed from the hand's new
            // roll, then the fingers are posed; without an anchor the frame's finger data is
            // ignored.
            if (data.RightHandAnchor != null && !data.RightHandAnchor.LocalRotation.Equals(new Quaternion()))
            {
                m_rHand.transform.rotation = root_JNT.localToWorldMatrix.rotation * (data.RightHandAnchor.LocalRotation * rHandAnchorOffsetQ);
                AjustTwisController(_rForearmTwisController, _rFTwisTemp);
                m_rHand.UpdateHand(data.RightHandBoneList);
            }
            else
            {
                m_rHand.ResetHand();
                m_rHand.transform.localRotation = Quaternion.identity;
            }


            if (data.LeftHandAnchor != null && !data.LeftHandAnchor.LocalRotation.Equals(new Quaternion()))
            {
                m_lHand.transform.rotation = root_JNT.localToWorldMatrix.rotation * (data.LeftHandAnchor.LocalRotation * lHandAnchorOffsetQ);
                AjustTwisController(_lForearmTwisController, _lFTwisTemp);
                m_lHand.UpdateHand(data.LeftHandBoneList);
            }
            else
            {
                m_lHand.ResetHand();
                m_lHand.transform.localRotation = Quaternion.identity;
            }

        }

        float twisAngle;
        /// <summary>
        /// Gives the twist controller half of the hand's roll: its local rotation is reset to
        /// identity under its parent, the signed angle from its up axis to the hand-following
        /// temp's up axis is measured about its right axis, and half of it is applied about local
        /// x. Example: a 60° difference turns it 30°.
        /// </summary>
        public void AjustTwisController(Transform twis, Transform twisTemp)
        {
            twis.localRotation = Quaternion.identity;
            twisAngle = Vector3.SignedAngle(twis.up, twisTemp.up, twis.right);
            twis.Rotate(new Vector3(twisAngle * 0.5f, 0, 0), Space.Self);
        }

        /// <summary>
        /// An index in the map sets the mapped blend shape to the incoming weight; index 6 drives
        /// shapes 68 and 69 at half weight each; any other index is ignored. Example: index 9 at 80
        /// sets shape 49 to 80, and index 6 at 80 sets 68 and 69 to 40.
        /// </summary>
        public void ApplyExpressivData(X3DAvatarExpressivData data)
        {
            if (data.HeadBlendShapeParam != null)
            {
                foreach (X3DBlendShapeParam item in data.HeadBlendShapeParam)
                {
                    if (X3DTOLOD_ExpressiveDic.ContainsKey(item.Index))
                    {
                        headMesh.SetBlendShapeWeight(X3DTOLOD_ExpressiveDic[item.Index], item.Weight);
                    }
                    else if (item.Index == 6)
                    {
                        headMesh.SetBlendShapeWeight(68, item.Weight * 0.5f);
                        headMesh.SetBlendShapeWeight(69, item.Weight * 0.5f);
                    }
                }
            }

        }

        public override void Uninitialize()
        {
        }

        /// <summary>
        /// Looks first in an AssetBundles/Configs folder beside the data folder, then in the
        /// streaming assets Configs folder; the first file that exists and reads as non-null text
        /// is parsed, otherwise default(T), null for classes, is returned.
        /// </summary>
        public static T LoadConfig<T>(string path)
        {
            string assetPath = Path.Combine(Application.streamingAssetsPath, "YearEndSummaryApp/Configs", path);
            string isolatePath = Path.Combine(GetParentPath(Application.dataPath), "AssetBundles/Configs", path);

            if (AssertFileUtil.FileIsExit(isolatePath))
            {
                string json = AssertFileUtil.ReadAllText(isolatePath);
                if (json != null)
                    return JsonUtility.FromJson<T>(json);
            }
            if (AssertFileUtil.FileIsExit(assetPath))
            {
                string json = AssertFileUtil.ReadAllText(assetPath);
                if (json != null)
                    return JsonUtility.FromJson<T>(json);
            }

            return default(T);
        }

        /// <summary>
        /// Cuts at the last '/' only. Example: "/game/App_Data" gives "/game"; "/Data" with its
        /// slash at 0, a path without '/', null and empty come back unchanged.
        /// </summary>
        public static string GetParentPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            int lastSlash = path.LastIndexOf("/");
            if (lastSlash > 0)
            {
                return path.Substring(0, lastSlash);
            }
            return path;
        }
    }
}
