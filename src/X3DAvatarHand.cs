/*
 * Simpler finger driver without offsets: Start maps 24 fixed child paths under this object to keys
 * 0–23 and saves their local rotations as the rest pose; UpdateHand copies incoming rotations onto
 * those bones as local rotations, and ResetHand restores the rest pose. IsLeft must be set before
 * Start runs, since it picks the bone name prefix.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AvatarPlayer
{
    public class X3DAvatarHand : MonoBehaviour
    {
        /// <summary>
        /// Read only in Start; changing it later does not remap the bones.
        /// </summary>
        public bool IsLeft = false; 
        
        public Dictionary<int, Transform> ThisHandDic = new Dictionary<int, Transform>();
        public Dictionary<int, Quaternion> HandQtnDic = new Dictionary<int, Quaternion>();
        
        public readonly string leftStr = "b_l_";
        public readonly string rightStr = "b_r_";

        /// <summary>
        /// Calling Start directly as well as letting Unity call it adds each key twice, which
        /// Dictionary.Add rejects with an exception.
        /// </summary>
        public void Start()
        {
            // Same key-to-path table as VRAvatarHand, but built in Start, so the map stays empty
            // until this component first starts.
            var hand = IsLeft ? leftStr : rightStr;

            ThisHandDic.Add(0, transform.Find(hand + "wrist"));
            ThisHandDic.Add(1, transform.Find(hand + "wrist/" + hand + "forearm_stub"));
            ThisHandDic.Add(2, transform.Find(hand + "wrist/" + hand + "thumb0"));
            ThisHandDic.Add(3, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1"));
            ThisHandDic.Add(4, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1/" + hand + "thumb2"));
            ThisHandDic.Add(5, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1/" + hand + "thumb2/" +
                                              hand + "thumb3"));
            ThisHandDic.Add(6, transform.Find(hand + "wrist/" + hand + "index1"));
            ThisHandDic.Add(7, transform.Find(hand + "wrist/" + hand + "index1/" + hand + "index2"));
            ThisHandDic.Add(8, transform.Find(hand + "wrist/" + hand + "index1/" + hand + "index2/" + hand + "index3"));
            ThisHandDic.Add(9, transform.Find(hand + "wrist/" + hand + "middle1"));
            ThisHandDic.Add(10, transform.Find(hand + "wrist/" + hand + "middle1/" + hand + "middle2"));
            ThisHandDic.Add(11, transform.Find(hand + "wrist/" + hand + "middle1/" + hand + "middle2/" + hand +
                                               "middle3"));
            ThisHandDic.Add(12, transform.Find(hand + "wrist/" + hand + "ring1"));
            ThisHandDic.Add(13, transform.Find(hand + "wrist/" + hand + "ring1/" + hand + "ring2"));
            ThisHandDic.Add(14, transform.Find(hand + "wrist/" + hand + "ring1/" + hand + "ring2/" + hand + "ring3"));
            ThisHandDic.Add(15, transform.Find(hand + "wrist/" + hand + "pinky0"));
            ThisHandDic.Add(16, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1"));
            ThisHandDic.Add(17, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1/" + hand +
                                               "pinky2"));
            ThisHandDic.Add(18, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1/" + hand + "pinky2/" +
                                               hand + "pinky3"));
            ThisHandDic.Add(19, transform.Find(hand + "wrist/" + hand + "thumb0/" + hand + "thumb1/" + hand + "thumb2/" +
                                               hand + "thumb3/" + hand + "thumb_null"));
            ThisHandDic.Add(20, transform.Find(hand + "wrist/" + hand + "index1/" + hand + "index2/" + hand +
                                               "index3/" + hand + "index_null"));
            ThisHandDic.Add(21, transform.Find(hand + "wrist/" + hand + "middle1/" + hand + "middle2/" + hand +
                                               "middle3/" + hand + "middle_null"));
            ThisHandDic.Add(22, transform.Find(hand + "wrist/" + hand + "ring1/" + hand + "ring2/" + hand + "ring3/" +
                                               hand + "ring_null"));
            ThisHandDic.Add(23, transform.Find(hand + "wrist/" + hand + "pinky0/" + hand + "pinky1/" + hand + "pinky2/" +
                                               hand + "pinky3/" + hand + "pinky_null"));

            // Every path must exist: a null entry has no transform to read here, and ResetHand
            // reads every entry too.
            foreach (var pair in ThisHandDic)
            {
                HandQtnDic.Add(pair.Key, pair.Value.transform.localRotation);
            }
        }

        public void UpdateHand(List<X3DAvatarTransform> handDataList)
        {
            // A null list leaves the fingers unchanged.
            if (handDataList != null)
            {
                for (var i = 0; i < handDataList.Count; i++)
                {
                    var d = handDataList[i];
                    // Name must be a decimal integer, otherwise int.Parse throws; keys outside
                    // 0–23 are ignored.
                    if (ThisHandDic.ContainsKey(int.Parse(d.Name)))
                    {
                        // Unlike VRAvatarHand, the rotation is used as a local rotation and an
                        // identity value is applied too, so incoming data must be in each bone's
                        // parent frame.
                        ThisHandDic[int.Parse(d.Name)].localRotation = d.LocalRotation;
                    }
                }
            }
        }
        
        public void ResetHand()
        {
            foreach (var pair in ThisHandDic)
            {
                // Before Start the map is empty and this does nothing.
                pair.Value.transform.localRotation = HandQtnDic[pair.Key];
            }
        }
    }
}
