/*
 * Drives one hand's finger bones from streamed rotations. Init maps 24 fixed child paths to
 * integer keys 0–23 and records two rest poses: local rotations, used by ResetHand, and rotations
 * relative to a reference root, exported by GetStandardHandData. Passing another model's exported
 * data to InitOffsetQDic builds per-bone corrections that UpdateHand then applies, so incoming
 * poses recorded on that model land on this model's rest pose. Init must run before any other
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AvatarPlayer
{
    public class VRAvatarHand : MonoBehaviour
    {
        //骨骼使用哈希表，索引为官方数据表中高精度hand data里的nodeIndex，取值为数据表中高精度hand data中的NodeName
        public Dictionary<int, Transform> ThisHandDic = new Dictionary<int, Transform>();
        /// <summary>
        /// Local rotations taken at Init, only for bones that were found; ResetHand restores from
        /// here.
        /// </summary>
        public Dictionary<int, Quaternion> HandQtnDic = new Dictionary<int, Quaternion>();
        /// <summary>
        /// Rest rotations in the root's frame: root.worldToLocalMatrix.rotation times the bone's
        /// world rotation.
        /// </summary>
        private Dictionary<int, Quaternion> _standardHandData = new ();
        
        /// <summary>
        /// Per-bone correction inverse(model rest) * own rest, filled by InitOffsetQDic; when
        /// empty, incoming rotations are applied uncorrected.
        /// </summary>
        private Dictionary<int, Quaternion> _offsetQDic = new Dictionary<int, Quaternion>();

        public bool IsLeft;
        protected Transform _root;
        
        public void Init(Transform root, bool isLeft)
        {
            _root = root;
            IsLeft = isLeft;
            var leftStr = "b_l_";
            var rightStr = "b_r_";
            var hand = IsLeft ? leftStr : rightStr;
            // Transform.Find returns null for a missing path; such entries stay in the map but are
            // skipped by the rest-pose loops and by UpdateHand. Add throws on a duplicate key, so
            // Init may run only once per component.
            ThisHandDic.Add(0, transform.Find(hand + "wrist"));
            ThisHandDic.Add(1, transform.Find(hand + "wrist/" + hand + "forearm_stub"));
            ThisHandDic.Add(2, transform.Find(hand + "wrist/" + hand + "thumb0"));
            ThisHandDic.Add(3, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1"));
            ThisHandDic.Add(4, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1/" + hand + "thumb2"));
            ThisHandDic.Add(5, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1/" + hand + "thumb2/" + hand + "thumb3"));
            ThisHandDic.Add(6, transform.Find(hand + "wrist/" + hand + "index1"));
            ThisHandDic.Add(7, transform.Find(hand + "wrist/" + hand + "index1/" + hand + "index2"));
            ThisHandDic.Add(8, transform.Find(hand + "wrist/" + hand + "index1/" + hand + "index2/" + hand + "index3"));
            ThisHandDic.Add(9, transform.Find(hand + "wrist/" + hand + "middle1"));
            ThisHandDic.Add(10, transform.Find(hand + "wrist/" + hand + "middle1/" + hand + "middle2"));
            ThisHandDic.Add(11, transform.Find(hand + "wrist/" + hand + "middle1/" + hand + "middle2/" + hand + "middle3"));
            ThisHandDic.Add(12, transform.Find(hand + "wrist/" + hand + "ring1"));
            ThisHandDic.Add(13, transform.Find(hand + "wrist/" + hand + "ring1/" + hand + "ring2"));
            ThisHandDic.Add(14, transform.Find(hand + "wrist/" + hand + "ring1/" + hand + "ring2/" + hand + "ring3"));
            ThisHandDic.Add(15, transform.Find(hand + "wrist/" + hand + "pinky0"));
            ThisHandDic.Add(16, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1"));
            ThisHandDic.Add(17, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1/" + hand + "pinky2"));
            ThisHandDic.Add(18, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1/" + hand + "pinky2/" + hand + "pinky3"));
            ThisHandDic.Add(19, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1/" + hand + "thumb2/" + hand + "thumb3/" + hand + "thumb_null"));
            ThisHandDic.Add(20, transform.Find(hand + "wrist/" + hand + "index1/" + hand + "index2/" + hand + "index3/" + hand + "index_null"));
            ThisHandDic.Add(21, transform.Find(hand + "wrist/" + hand + "middle1/" + hand + "middle2/" + hand + "middle3/" + hand + "middle_null"));
            ThisHandDic.Add(22, transform.Find(hand + "wrist/" + hand + "ring1/" + hand + "ring2/" + hand + "ring3/" + hand + "ring_null"));
            ThisHandDic.Add(23, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1/" + hand + "pinky2/" + hand + "pinky3/" + hand + "pinky_null"));

            foreach (var pair in ThisHandDic)
            {
                if (pair.Value != null)
                {
                    HandQtnDic.Add(pair.Key, pair.Value.transform.localRotation);
                }
            }
            
            foreach (var pair in ThisHandDic)
            {
                if (pair.Value != null)
                {
                    _standardHandData.Add(pair.Key, _root.worldToLocalMatrix.rotation * pair.Value.rotation);
                }
            }
        }

        /// <summary>
        /// Names are the integer keys as decimal strings, the same format UpdateHand and
        /// InitOffsetQDic parse.
        /// </summary>
        public List<X3DAvatarTransform> GetStandardHandData()
        {
            var standardHandData = new List<X3DAvatarTransform>();
            foreach (var keyValuePair in _standardHandData)
            {
                var transform = new X3DAvatarTransform();
                transform.Name = keyValuePair.Key.ToString();
                transform.LocalRotation = keyValuePair.Value;
                standardHandData.Add(transform);
            }

            return standardHandData;
        }

        public void InitOffsetQDic(List<X3DAvatarTransform> modelStandard)
        {
            _offsetQDic.Clear();
            for (int i = 0; i < modelStandard.Count; i++)
            {
                // int.Parse throws FormatException on a non-numeric Name; keys this hand lacks are
                // ignored.
                var key = int.Parse(modelStandard[i].Name);
                if (_standardHandData.ContainsKey(key))
                {
                    // Example: if an incoming rotation equals the model's rest M, UpdateHand
                    // computes M * inverse(M) * S = S, so this bone lands exactly on its own rest
                    // rotation S.
                    _offsetQDic.Add(key,
                        Quaternion.Inverse(modelStandard[i].LocalRotation) * _standardHandData[key]);
                }
            }
        }

        public void UpdateHand(List<X3DAvatarTransform> handDataList)
        {
            if (handDataList != null)
            {
                for (var i = 0; i < handDataList.Count; i++)
                {
                    var d = handDataList[i];
                    var key = int.Parse(d.Name);
                    if (ThisHandDic.ContainsKey(key) && ThisHandDic[key] != null)
                    {
                        // Unity's quaternion comparison is approximate, so near-identity values
                        // are also treated as not driven and leave the bone as it is.
                        if (d.LocalRotation != Quaternion.identity)//非单位四元数才驱动，有偏差值时校准
                        {
                            if (_offsetQDic.Count!=0&&_offsetQDic.ContainsKey(key))
                                ThisHandDic[key].rotation = _root.localToWorldMatrix.rotation * (d.LocalRotation * _offsetQDic[key]);
                            else
                                ThisHandDic[key].rotation = _root.localToWorldMatrix.rotation * d.LocalRotation;
                        }
                    } 
                }
            }
        }

        public void ResetHand()
        {
            foreach (var pair in ThisHandDic)
            {
                if (HandQtnDic.ContainsKey(pair.Key))
                {
                    // Only bones found at Init have an entry in HandQtnDic, so missing bones are
                    // skipped here.
                    pair.Value.transform.localRotation = HandQtnDic[pair.Key];
                }
            }
        }

    }
}
