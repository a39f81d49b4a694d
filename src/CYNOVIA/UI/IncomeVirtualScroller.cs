/*
 * Shows a list of gift records as recycled elements in a virtual scroller and animates those
 * elements. Setting the list re-binds the visible elements, each to the record at its index.
 * DoStartAnimation plays each visible element's entry animation one at a time, spaced by
 * startAnimDelay. BeginSlideElements takes marked elements as references and computes where the
 * unmarked elements to their right should move; ManagedUpdate then eases them there over
 * slideDuration and raises OnSlideAnimationComplete. Both animations advance only from
 * ManagedUpdate, so they finish only while it keeps being called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SyneMex.Events;
using CYNOVIA.UI;
using CYNOVIA.DataModels;
using CYNOVIA.Stats;
using CYNOVIA.Mail;
using CYNOVIA.Utils;
using System;
using CYNOVIA.Facebook;
using CYNOVIA.Audio;
namespace CYNOVIA.UI {
    public class IncomeVirtualScroller : VirtualContentScroller {
        /// <summary>
        /// Source data for the scroller; null is treated as an empty list by GetDataLength and
        /// GetGiftByIndex.
        /// </summary>
        private List<GiftDataModel> revenueCollects;
        private DateTime _startTime;
        private bool _isSliding;
        /// <summary>
        /// Parallel lists: entry i of each start and end list belongs to entry i of _topRow or
        /// _bottomRow. BeginSlideElements fills them, and they are cleared when the slide
        /// completes.
        /// </summary>
        private List<Vector3> _startTopPositions = new List<Vector3>();
        private List<Vector3> _endTopPositions = new List<Vector3>();
        private List<Vector3> _startBotPositions = new List<Vector3>();
        private List<Vector3> _endBotPositions = new List<Vector3>();
        private List<Transform> _topRow = new List<Transform>();
        private List<Transform> _bottomRow = new List<Transform>();
        /// <summary>
        /// Slide length in seconds, timed with DateTime.Now rather than Time.time, so
        /// Time.timeScale does not change it.
        /// </summary>
        private float slideDuration = 0.25f;

        private bool _isStartAnimating;
        /// <summary>
        /// Index of the next element to start-animate; _nextStartAnimTime is the Time.time at which
        /// it may play.
        /// </summary>
        private int _startAnimIndex;
        public float startAnimDelay = 0.25f;
        private float _nextStartAnimTime;

        public SlideAnimationComplete OnSlideAnimationComplete;
        public delegate void SlideAnimationComplete();

        /// <summary>
        /// Stores the list reference and re-binds the visible elements right away.
        /// </summary>
        public void SetRevenueCollects(List<GiftDataModel> revs) {
            revenueCollects = revs;
            UpdateDataElements();
        }

        public override int GetDataLength() {
            int ret = 0;
            if (revenueCollects != null) {
                return revenueCollects.Count;
            }
            return ret;
        }

        /// <summary>
        /// Binds a recycled element to the record at index; an index outside the list gives a null
        /// record to SetMessage.
        /// </summary>
        protected override void UpdateElementAtIndex(RectTransform rt, int index) {
            GiftCenterIncomeView view = rt.GetComponent<GiftCenterIncomeView>();
            GiftDataModel gift = GetGiftByIndex(index);
            view.SetMessage(gift, false);
        }

        private GiftDataModel GetGiftByIndex(int index) {
            if (revenueCollects == null) { return null; }
            GiftDataModel gift = null;
            if (index >= 0 && index < revenueCollects.Count) {
                gift = revenueCollects[index];
            }
            return gift;
        }

        /// <summary>
        /// Plays the claim animation on each visible element that currently holds a record;
        /// recycled elements without one are skipped.
        /// </summary>
        public void DisableAllClaimButtons() {
            for (int i = 0; i < _elements.Count; i++) {
                GiftCenterIncomeView view = _elements[i].GetComponent<GiftCenterIncomeView>();
                if (view.GetMessage() != null) {
                    view.PlayClaimAnim();
                }
            }
        }

        /// <summary>
        /// Does nothing while a slide is running. Rows are told apart by local y: elements whose y
        /// floors to 0 form the top row, all others the bottom row.
        /// </summary>
        public void BeginSlideElements()
        {
            if (_isSliding) { return; }
            _topRow.Clear();
            _bottomRow.Clear();
            _startTopPositions.Clear();
            _startBotPositions.Clear();
            _endTopPositions.Clear();
            _endBotPositions.Clear();

            Vector3 topLeavingPos = Vector3.zero;
            Vector3 botLeavingPos = Vector3.zero;
            int i;
            bool hasTopReference = false;
            bool hasBottomReference = false;
            float width = 0;
            Transform view;
            GiftCenterIncomeView giftView;
            int elementCount = _elements.Count;
            //find leaving elements and use them as references
            for (i = 0; i < elementCount; i++)
            {
                view = _elements[i];
                giftView = view.GetComponent<GiftCenterIncomeView>();
                // Only the first marked element met in _elements order becomes its row's
                // reference, which need not be the leftmost one. width comes from whichever
                // reference is found last and is shared by both rows.
                if (giftView.IsMarked)
                {
                    if (Mathf.FloorToInt(view.localPosition.y) == 0)
                    {
                        if (!hasTopReference)
                        {
                            topLeavingPos = view.localPosition;
                            width = ((RectTransform)view).sizeDelta.x;
                            hasTopReference = true;
                        }
                    }
                    else
                    {
                        if (!hasBottomReference)
                        {
                            botLeavingPos = view.localPosition;
                            width = ((RectTransform)view).sizeDelta.x;
                            hasBottomReference = true;
                        }
                    }
                }
            }
            // With no marked element nothing moves and _isSliding stays false, so
            // OnSlideAnimationComplete is not raised.
            if (hasTopReference || hasBottomReference)
            {
                float topLeavingX = topLeavingPos.x;
                float botLeavingX = botLeavingPos.x;
                //find all elements to slide based on the two refernce leaving positions x values
                for (i = 0; i < elementCount; i++)
                {
                    view = _elements[i];
                    giftView = view.GetComponent<GiftCenterIncomeView>();
                    if (!giftView.IsMarked)
                    {
                        if (Mathf.FloorToInt(view.localPosition.y) == 0)
                        {
                            if (hasTopReference)
                            {
                                // Only unmarked elements to the right of their row's reference
                                // move; elements to its left stay put.
                                if (view.localPosition.x > topLeavingX)
                                {
                                    _topRow.Add(view);
                                }
                            }
                        }else if (hasBottomReference)
                        {
                            if (view.localPosition.x > botLeavingX)
                            {
                                _bottomRow.Add(view);
                            }
                        }
                    }
                }

                //calculate the start and end positions of all the elements of top and bottom rows
                for (i = 0; i < _topRow.Count; i++)
                {
                    view = _topRow[i];
                    Vector3 startPos = view.localPosition;
                    // Targets are packed from the reference in list order, keeping y and z:
                    // reference x 0, width 200 and spacing.x 10 give targets 0, 210, 420. They
                    // come out left to right only if _elements holds each row in that order.
                    Vector3 endPos = new Vector3(topLeavingX + i * width + i * spacing.x, startPos.y, startPos.z);
                    _startTopPositions.Add(startPos);
                    _endTopPositions.Add(endPos);
                }

                for (i = 0; i < _bottomRow.Count; i++)
                {
                    view = _bottomRow[i];
                    Vector3 startPos = view.localPosition;
                    Vector3 endPos = new Vector3(botLeavingX + i * width + i * spacing.x, startPos.y, startPos.z);
                    _startBotPositions.Add(startPos);
                    _endBotPositions.Add(endPos);
                }
                _startTime = DateTime.Now;
                _isSliding = true;
            }
        }

        public bool IsSliding() {
            return _isSliding;
        }

        /// <summary>
        /// Restarts from the first element; it plays on the next ManagedUpdate because
        /// _nextStartAnimTime is set to the current time.
        /// </summary>
        public void DoStartAnimation() {
            _isStartAnimating = true;
            _startAnimIndex = 0;
            _nextStartAnimTime = Time.time;
        }

        public override void ManagedUpdate() {
            // Unity's overloaded == reports a destroyed component as null, so updates stop once
            // this object is destroyed.
            if (this == null) { return; }
            base.ManagedUpdate();
            if (_isStartAnimating) {
                float time = Time.time;
                if (time >= _nextStartAnimTime) {
                    // Each element plays startAnimDelay after the previous one: with the default
                    // 0.25 and four elements, at 0, 0.25, 0.5 and 0.75 seconds.
                    _nextStartAnimTime = time + startAnimDelay;
                    if (_startAnimIndex < _elements.Count) {
                        RectTransform rt = _elements[_startAnimIndex];
                        rt.GetComponent<IVirtualContentItem>().PlayStartAnim();
                        _startAnimIndex++;
                    }
                    // Checked after the increment so the flag clears on the same frame as the last
                    // element; with no elements it clears at the first check.
                    if (_startAnimIndex >= _elements.Count) {
                        _isStartAnimating = false;
                    }
                }
            }
            if (_isSliding) {
                // Fraction of the slide elapsed, capped at 1: 0.1 s into a 0.25 s slide gives 0.4,
                // which the SMOOTH curve reshapes before the lerp.
                float percentage = Mathf.Min(1, (float)(DateTime.Now - _startTime).TotalSeconds / slideDuration);
                Vector3 start;
                Vector3 end;
                int i;
                int count = _topRow.Count;
                for (i = 0; i < count; i++)
                {
                    start = _startTopPositions[i];
                    end = _endTopPositions[i];
                    Vector3 pos = Vector3.Lerp(start, end, CYNOVIA.Utils.LerpUtility.CurvePercentage(percentage, LerpUtility.LerpCurve.SMOOTH));
                    _topRow[i].localPosition = pos;
                }
                int count2 = _bottomRow.Count;
                for (i = 0; i < count2; i++)
                {
                    start = _startBotPositions[i];
                    end = _endBotPositions[i];
                    Vector3 pos = Vector3.Lerp(start, end, CYNOVIA.Utils.LerpUtility.CurvePercentage(percentage, LerpUtility.LerpCurve.SMOOTH));
                    _bottomRow[i].localPosition = pos;
                }

                // The last frame places every element at its end position before the lists are
                // cleared, then the callback fires once.
                if (percentage >= 1.0f) {
                    _isSliding = false;
                    _topRow.Clear();
                    _bottomRow.Clear();
                    _startTopPositions.Clear();
                    _startBotPositions.Clear();
                    _endTopPositions.Clear();
                    _endBotPositions.Clear();
                    if (OnSlideAnimationComplete != null) {
                        OnSlideAnimationComplete();
                    }
                }
            }
        }
    }
}
