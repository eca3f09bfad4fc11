/*
 * Poses the finger bones under one hand bone from numbered, root-relative rotations. Init fixes a
 * table of slots 0 to 23 to finger transforms and records two rest poses: local rotations for
 * ResetHand and root-relative rotations as the standard data. One of the InitOffsetQDic overloads
 * then builds per-slot offsets, and UpdateHand applies each frame's rotations through them,
 * converting to world space with the root's rotation.
 */
using System.Collections.Generic;
using UnityEngine;


namespace AvatarPlayer
{
    public class VRLOD2AvatarHand : MonoBehaviour
    {
        public bool IsLeft;
        protected Transform _root;
        /// <summary>
        /// Slot layout: 0-2 and 15 are null; 3-5, 6-8, 9-11, 12-14 and 16-18 are the three joints
        /// of Finger0 to Finger4; 19-23 are the Nub ends of Finger0 to Finger4. Slots whose bone
        /// isn't found are null too.
        /// </summary>
        public Dictionary<int, Transform> ThisHandDic = new Dictionary<int, Transform>();
        /// <summary>
        /// Rest local rotations, keyed only for slots that were non-null at Init, so ResetHand
        /// skips null slots.
        /// </summary>
        public Dictionary<int, Quaternion> HandQtnDic = new Dictionary<int, Quaternion>();

        /// <summary>
        /// Rest rotations relative to the root, recorded by Init; source for GetStandardHandData
        /// and the one-argument offset builder.
        /// </summary>
        Dictionary<int, Quaternion> _standardHandData = new Dictionary<int, Quaternion>();
        /// <summary>
        /// Per-slot offsets; slots missing here are written from raw data by UpdateHand.
        /// </summary>
        Dictionary<int, Quaternion> _offsetQDic = new Dictionary<int, Quaternion>();

        public void Init(Transform root, bool isLeft)
        {
            _root = root;
            IsLeft = isLeft;

            string LPrefix = "Bip001 L ";
            string RPrefix = "Bip001 R ";
            string xPrefix = IsLeft ? LPrefix : RPrefix;

            ThisHandDic.Add(0, null);
            ThisHandDic.Add(1, null);
            ThisHandDic.Add(2, null);
            ThisHandDic.Add(3, transform.Find(xPrefix + "Finger0"));
            ThisHandDic.Add(4, transform.Find(xPrefix + "Finger0/" + xPrefix + "Finger01"));
            ThisHandDic.Add(5, transform.Find(xPrefix + "Finger0/" + xPrefix + "Finger01/" + xPrefix + "Finger02"));
            ThisHandDic.Add(6, transform.Find(xPrefix + "Finger1"));
            ThisHandDic.Add(7, transform.Find(xPrefix + "Finger1/" + xPrefix + "Finger11"));
            ThisHandDic.Add(8, transform.Find(xPrefix + "Finger1/" + xPrefix + "Finger11/" + xPrefix + "Finger12"));
            ThisHandDic.Add(9, transform.Find(xPrefix + "Finger2"));
            ThisHandDic.Add(10, transform.Find(xPrefix + "Finger2/" + xPrefix + "Finger21"));
            ThisHandDic.Add(11, transform.Find(xPrefix + "Finger2/" + xPrefix + "Finger21/" + xPrefix + "Finger22"));
            ThisHandDic.Add(12, transform.Find(xPrefix + "Finger3"));
            ThisHandDic.Add(13, transform.Find(xPrefix + "Finger3/" + xPrefix + "Finger31"));
            ThisHandDic.Add(14, transform.Find(xPrefix + "Finger3/" + xPrefix + "Finger31/" + xPrefix + "Finger32"));
            ThisHandDic.Add(15, null);
            ThisHandDic.Add(16, transform.Find(xPrefix + "Finger4"));
            ThisHandDic.Add(17, transform.Find(xPrefix + "Finger4/" + xPrefix + "Finger41"));
            ThisHandDic.Add(18, transform.Find(xPrefix + "Finger4/" + xPrefix + "Finger41/" + xPrefix + "Finger42"));
            ThisHandDic.Add(19, transform.Find(xPrefix + "Finger0/" + xPrefix + "Finger01/" + xPrefix + "Finger02/" + xPrefix + "Finger0Nub/"));
            ThisHandDic.Add(20, transform.Find(xPrefix + "Finger1/" + xPrefix + "Finger11/" + xPrefix + "Finger12/" + xPrefix + "Finger1Nub/"));
            ThisHandDic.Add(21, transform.Find(xPrefix + "Finger2/" + xPrefix + "Finger21/" + xPrefix + "Finger22/" + xPrefix + "Finger2Nub/"));
            ThisHandDic.Add(22, transform.Find(xPrefix + "Finger3/" + xPrefix + "Finger31/" + xPrefix + "Finger32/" + xPrefix + "Finger3Nub/"));
            ThisHandDic.Add(23, transform.Find(xPrefix + "Finger4/" + xPrefix + "Finger41/" + xPrefix + "Finger42/" + xPrefix + "Finger4Nub/"));

            foreach (KeyValuePair<int, Transform> item in ThisHandDic)
            {
                if (item.Value != null)
                {
                    HandQtnDic.Add(item.Key, item.Value.transform.localRotation);
                }
            }


            foreach (KeyValuePair<int, Transform> item in ThisHandDic)
            {
                if (item.Value != null)
                {
                    // The root's worldToLocalMatrix rotation times the bone's world rotation gives
                    // its rotation relative to the root, the inverse of the conversion UpdateHand
                    // makes.
                    _standardHandData.Add(item.Key, _root.worldToLocalMatrix.rotation * item.Value.rotation);
                }
            }
        }

        /// <summary>
        /// Names are slot numbers as strings, the form UpdateHand and InitOffsetQDic parse back.
        /// </summary>
        public List<X3DAvatarTransform> GetStandardHandData()
        {
            List<X3DAvatarTransform> returnList = new List<X3DAvatarTransform>();

            foreach (KeyValuePair<int, Quaternion> item in _standardHandData)
            {
                X3DAvatarTransform temp = new X3DAvatarTransform();
                temp.Name = item.Key.ToString();
                temp.LocalRotation = item.Value;
                returnList.Add(temp);
            }

            return returnList;
        }

        /// <summary>
        /// Offset = Inverse(given rotation) * this hand's standard rotation; entries without a
        /// matching slot are skipped, and names must parse as integers or int.Parse throws.
        /// </summary>
        public void InitOffsetQDic(List<X3DAvatarTransform> modelStandard)
        {
            _offsetQDic.Clear();
            // 初始化 hand 数据的 offset 四元数
            for (int i = 0; i < modelStandard.Count; i++)
            {
                int key = int.Parse(modelStandard[i].Name);
                if (_standardHandData.ContainsKey(key))
                {
                    _offsetQDic.Add(key, Quaternion.Inverse(modelStandard[i].LocalRotation) * _standardHandData[key]);
                }
            }
        }

        /// <summary>
        /// Pairs entries by name, offset = Inverse(origin) * target. Matched target entries are
        /// removed from the caller's list, so duplicate names pair in order and the list is shorter
        /// afterwards; origin names must be integer strings.
        /// </summary>
        public void InitOffsetQDic(List<X3DAvatarTransform> origin, List<X3DAvatarTransform> target)
        {
            _offsetQDic.Clear();
            for (int i = 0; i < origin.Count; i++)
            {
                int key = int.Parse(origin[i].Name);
                X3DAvatarTransform targetItem = target.Find(item => item.Name == origin[i].Name);
                target.Remove(targetItem);
                if (targetItem != null)
                {
                    _offsetQDic.Add(key, Quaternion.Inverse(origin[i].LocalRotation) * targetItem.LocalRotation);
                }
            }
        }

        public void UpdateHand(List<X3DAvatarTransform> handDataList)
        {
            if (handDataList != null)
            {
                for (int i = 0; i < handDataList.Count; i++)
                {
                    X3DAvatarTransform item = handDataList[i];

                    int itemindex = int.Parse(item.Name);
                    // Slots outside the table, null slots and an identity rotation (by Unity's
                    // approximate quaternion equality) are skipped, so identity acts as no data
                    // and leaves that bone as it was.
                    if (ThisHandDic.ContainsKey(itemindex) && ThisHandDic[itemindex] != null && item.LocalRotation != Quaternion.identity)
                    {
                        // With an offset the rotation is mapped onto this model's rest pose;
                        // without one it is used as given.
                        if (_offsetQDic.Count != 0 && _offsetQDic.ContainsKey(itemindex))
                            ThisHandDic[itemindex].rotation = _root.localToWorldMatrix.rotation * (item.LocalRotation * _offsetQDic[itemindex]);
                        else
                            ThisHandDic[itemindex].rotation = _root.localToWorldMatrix.rotation * item.LocalRotation;
                    }
                }
            }
        }

        /// <summary>
        /// Restores each found finger's recorded rest local rotation; the hand bone itself is not
        /// changed here.
        /// </summary>
        public void ResetHand()
        {
            foreach (KeyValuePair<int, Transform> item in ThisHandDic)
            {
                if (HandQtnDic.ContainsKey(item.Key))
                {
                    item.Value.transform.localRotation = HandQtnDic[item.Key];
                }
            }
        }
    }
}
