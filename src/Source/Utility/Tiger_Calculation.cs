using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    /// <summary>
    /// Builds a random statement "LHS = RHS" whose two sides are trees of ADD, MULT and SUB nodes.
    /// Each side is built to hit a target sum, and the statement counts as correct only when the
    /// two targets are equal.
    /// </summary>
    class Tiger_Calculation
    {
        public Tiger_Calculation()
        {

        }

        /// <summary>
        /// iSumLHS is the LHS target. When bCorrect is false, the RHS target becomes the LHS's
        /// nudged value instead. Both term counts must be at least 1. On false, fields set before
        /// the failing side remain changed.
        /// </summary>
        public bool Initialise(int iMaxTerm, int iMaxTermForMult, int iSumLHS, bool bCorrect, int iNumTermsLHS, int iNumTermsRHS, Random hRNG)
        {
            int iSumRHS;
            string hStringRHS = null;
            int iEvalNumRHS = 0;
            string hStringLHS = null;
            int iEvalNumLHS = 0;

            // Store the random number generator
            m_hRNG = hRNG;

            // Store the min and max values for terms
            m_iMinTerm = 1;
            m_iMaxTerm = iMaxTerm;

            // Store the min and max values for terms for multiplications
            m_iMinTermForMult = 2;
            // MinMaxTree multiplies two operand maxima in int, and both are capped at this value.
            // Its square must therefore fit in an int.
            m_iMaxTermForMult = iMaxTermForMult;

            // The LHS must be built first, because its nudged value becomes the RHS target when
            // the statement is meant to be wrong.
            if (!InitialiseSide(ref m_haeOpsLHS, ref m_haiEvalOrderLHS, ref m_haiEvalPriorityLHS, ref m_haiTermsLHS, ref hStringLHS, ref iEvalNumLHS, iSumLHS, iNumTermsLHS))
            {
                // Construction failure
                return false;
            }

            if (bCorrect)
            {
                // Set RHS sum to LHS sum - the calculation will be correct
                iSumRHS = iSumLHS;
            }
            else
            {
                // Set RHS sum to LHS evaluated sum - the calculation will be incorrect
                iSumRHS = iEvalNumLHS;
            }

            if (!InitialiseSide(ref m_haeOpsRHS, ref m_haiEvalOrderRHS, ref m_haiEvalPriorityRHS, ref m_haiTermsRHS, ref hStringRHS, ref iEvalNumRHS, iSumRHS, iNumTermsRHS))
            {
                // Construction failure
                return false;
            }

            // Store the text version of the formula
            m_hString = string.Format("{0} = {1}", hStringLHS, hStringRHS);

            // Store the target sums
            m_iSumLHS = iSumLHS;
            m_iSumRHS = iSumRHS;

            // Construction success
            return true;
        }

        /// <summary>
        /// Writes an int version, then the formatter's graph, then an int close marker, so hWriter
        /// must write to hStream. LoadFromStream reads in the same order, so any change here needs
        /// a matching change there.
        /// </summary>
        public bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Write version of save data
            const int iSaveVersion = 0;
            hWriter.Write(iSaveVersion);

            // Save
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_haeOpsLHS = m_haeOpsLHS;
            hSaveData.m_haeOpsRHS = m_haeOpsRHS;
            hSaveData.m_haiEvalOrderLHS = m_haiEvalOrderLHS;
            hSaveData.m_haiEvalOrderRHS = m_haiEvalOrderRHS;
            hSaveData.m_haiEvalPriorityLHS = m_haiEvalPriorityLHS;
            hSaveData.m_haiEvalPriorityRHS = m_haiEvalPriorityRHS;
            hSaveData.m_haiTermsLHS = m_haiTermsLHS;
            hSaveData.m_haiTermsRHS = m_haiTermsRHS;
            // The generator object is part of the saved graph.
            hSaveData.m_hRNG = m_hRNG;
            hSaveData.m_hString = m_hString;
            hSaveData.m_iMaxTerm = m_iMaxTerm;
            hSaveData.m_iMaxTermForMult = m_iMaxTermForMult;
            hSaveData.m_iMinTerm = m_iMinTerm;
            hSaveData.m_iMinTermForMult = m_iMinTermForMult;
            hSaveData.m_iSumLHS = m_iSumLHS;
            hSaveData.m_iSumRHS = m_iSumRHS;

            // Serialise the save data
            hFormatter.Serialize(hStream, hSaveData);

            // Write close delimiter
            const int iSaveCloseDelim = 205971830;
            // Lets LoadFromStream detect a stream that is out of step after deserialising.
            hWriter.Write(iSaveCloseDelim);

            return true;
        }

        /// <summary>
        /// Returns false for any version other than 0, or when the close marker does not match.
        /// Fields are assigned before the marker is checked, so a false return can still leave them
        /// replaced.
        /// </summary>
        public bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = true;

            // Get save data version
            int iVersion = hReader.ReadInt32();
            if (iVersion == 0)
            {
                // Deserialise the save data
                SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);

                // Load the saveable state
                m_haeOpsLHS = hSaveData.m_haeOpsLHS;
                m_haeOpsRHS = hSaveData.m_haeOpsRHS;
                m_haiEvalOrderLHS = hSaveData.m_haiEvalOrderLHS;
                m_haiEvalOrderRHS = hSaveData.m_haiEvalOrderRHS;
                m_haiEvalPriorityLHS = hSaveData.m_haiEvalPriorityLHS;
                m_haiEvalPriorityRHS = hSaveData.m_haiEvalPriorityRHS;
                m_haiTermsLHS = hSaveData.m_haiTermsLHS;
                m_haiTermsRHS = hSaveData.m_haiTermsRHS;
                m_hRNG = hSaveData.m_hRNG;
                m_hString = hSaveData.m_hString;
                m_iMaxTerm = hSaveData.m_iMaxTerm;
                m_iMaxTermForMult = hSaveData.m_iMaxTermForMult;
                m_iMinTerm = hSaveData.m_iMinTerm;
                m_iMinTermForMult = hSaveData.m_iMinTermForMult;
                m_iSumLHS = hSaveData.m_iSumLHS;
                m_iSumRHS = hSaveData.m_iSumRHS;
            }
            else
            {
                // Invalid version, mark load as failed
                bSuccess = false;
            }

            // Read close delimiter
            int iSaveCloseDelim = hReader.ReadInt32();
            if (iSaveCloseDelim != 205971830)
            {
                // Mark load as failed - data was in unexpected state
                bSuccess = false;
            }

            return bSuccess;
        }

        public string Description
        {
            get
            {
                return m_hString;
            }
        }

        /// <summary>
        /// Compares the two target sums rather than evaluating either expression.
        /// </summary>
        public bool Correct
        {
            get
            {
                return m_iSumLHS == m_iSumRHS;
            }
        }

        public Int32 SumLHS
        {
            get
            {
                return m_iSumLHS;
            }
        }

        public Int32 SumRHS
        {
            get
            {
                return m_iSumRHS;
            }
        }

        /// <summary>
        /// Unknown ops give 0 rather than throwing.
        /// </summary>
        public static int Evaluate(TIGER_CALCULATION_OP eOp, int iLHS, int iRHS)
        {
            switch (eOp)
            {
                case TIGER_CALCULATION_OP.ADD:
                    {
                        // Performing addition
                        return iLHS + iRHS;
                    }

                case TIGER_CALCULATION_OP.MULT:
                    {
                        // Performing multiplication
                        return iLHS * iRHS;
                    }

                case TIGER_CALCULATION_OP.SUB:
                    {
                        // Performing subtraction
                        return iLHS - iRHS;
                    }
            }

            // Unknown op, evaluate to 0
            return 0;
        }

        /// <summary>
        /// Solves op(x, iRHS) == iLHS for x. For MULT the division truncates, e.g. Inverse(MULT, 7,
        /// 2) is 3, while 3 * 2 is only 6; MinMaxTree corrects lower bounds for this. A 0 divisor
        /// returns INFINITY with the dividend's sign, which node ranges treat as unbounded.
        /// </summary>
        public static int Inverse(TIGER_CALCULATION_OP eOp, int iLHS, int iRHS)
        {
            switch (eOp)
            {
                case TIGER_CALCULATION_OP.ADD:
                    {
                        // Inverse of addition is subtraction
                        return iLHS - iRHS;
                    }

                case TIGER_CALCULATION_OP.MULT:
                    {
                        // Inverse of multiply is divide
                        if (iRHS == 0)
                        {
                            // Divide by 0 is invalid. Set to infinity with the sign of the dividend
                            if (iLHS >= 0)
                            {
                                return INFINITY;
                            }
                            else
                            {
                                return -INFINITY;
                            }
                        }
                        else
                        {
                            return iLHS / iRHS;
                        }
                    }

                case TIGER_CALCULATION_OP.SUB:
                    {
                        // Inverse of subtract is add
                        return iLHS + iRHS;
                    }
            }

            // Unknown op, evaluate to 0
            return 0;
        }

        /// <summary>
        /// Builds one side of iNumTerms terms whose target value is iSum. iPlausibleError receives
        /// what the side evaluates to after one term is nudged. Each try redraws ops and order.
        /// After kiMaxTries failed tries it returns false and leaves haiTerms, hString and
        /// iPlausibleError untouched.
        /// </summary>
        protected bool InitialiseSide(ref TIGER_CALCULATION_OP[] haeOps, ref int[] haiEvalOrder, ref int[] haiEvalPriority, ref int[] haiTerms, ref string hString, ref int iPlausibleError, int iSum, int iNumTerms)
        {
            bool bSuccess = false;

            Tiger_Calc_Tree_Node hTotalSumNode = null;
            Tiger_Calc_Tree_Node hNode;
            int iTermNum;

            const int kiMaxTries = 10;
            int iRetryLoop;

            for (iRetryLoop = 0; iRetryLoop < kiMaxTries; ++iRetryLoop)
            {
                // Create the operator array
                ChooseOps(ref haeOps, iNumTerms - 1);

                // Create the eval order array
                ChooseEvalOrder(ref haiEvalOrder, ref haiEvalPriority, iNumTerms - 1);

                // With one term there is no op tree: the term is iSum itself and the first try
                // succeeds. Otherwise the root is haiEvalOrder[iNumTerms - 2], the op with the
                // highest rank, which is evaluated last.
                if (iNumTerms > 1)
                {
                    // There are some op nodes

                    // Build the tree of nodes
                    hTotalSumNode = BuildTree(haeOps, haiEvalPriority, haiEvalOrder[iNumTerms - 2]);

                    // Initialise the max/min values for the root node
                    hTotalSumNode.TargetValue = iSum;
                    // Pinning both bounds to iSum gives the root a single-value range, which
                    // MinMaxTree then pushes into every child.
                    hTotalSumNode.MaxValue = iSum;
                    hTotalSumNode.MinValue = iSum;

                    if (!MinMaxTree(hTotalSumNode))
                    {
                        // Failed to create valid root node max/min values, retry
                        continue;
                    }

                    // Choose result values for multiplication nodes
                    int iChoiceNum;
                    bool bRetry = false;

                    // Each ChooseMultiplicationResult call fixes at most one MULT node and then
                    // returns. One call per op is therefore enough to reach every MULT node.
                    // MinMaxTree between calls spreads each choice across the tree; its result is
                    // not checked here, and the choose functions test each node's bounds as they
                    // walk.
                    for (iChoiceNum = 0; iChoiceNum < iNumTerms - 1; ++iChoiceNum)
                    {
                        if (!ChooseMultiplicationResult(hTotalSumNode))
                        {
                            // Failed to choose a results for the multiplication nodes
                            // Retry
                            bRetry = true;
                            break;
                        }
                        else
                        {
                            MinMaxTree(hTotalSumNode);
                        }
                    }

                    if (bRetry)
                    {
                        // Retry
                        continue;
                    }

                    // MULT results are fixed first, so this pass sees products and factors as
                    // fixed values when it splits sums and differences.
                    for (iChoiceNum = 0; iChoiceNum < iNumTerms - 1; ++iChoiceNum)
                    {
                        if (!ChooseNonMultResult(hTotalSumNode))
                        {
                            // Failed to choose a results for the non-multiplication nodes
                            // Retry
                            bRetry = true;
                            break;
                        }
                        else
                        {
                            MinMaxTree(hTotalSumNode);
                        }
                    }

                    if (bRetry)
                    {
                        // Retry
                        continue;
                    }
                }

                // Succeeded, so break loop
                bSuccess = true;
                break;
            }

            if (bSuccess)
            {
                // Create the terms array
                haiTerms = new Int32[iNumTerms];

                if (iNumTerms > 1)
                {
                    // Fill the terms array with all of the result values for the nodes.
                    // This makes the results values the children of their respective sums
                    iTermNum = 0;

                    // Pushing Right before Left pops leaves left to right, so haiTerms follows the
                    // term order of the expression. The capacity is only an initial size.
                    Stack<Tiger_Calc_Tree_Node> hNodeStack = new Stack<Tiger_Calc_Tree_Node>(10);
                    hNodeStack.Push(hTotalSumNode);

                    while(hNodeStack.Count > 0)
                    {
                        hNode = hNodeStack.Pop();

                        if (hNode.Leaf)
                        {
                            // Set the current leaf node into the terms array 
                            haiTerms[iTermNum] = hNode.TargetValue;
                            ++iTermNum;
                        }
                        else
                        {
                            // Node is not a leaf, so push the children of the node
                            hNodeStack.Push(hNode.Right);
                            hNodeStack.Push(hNode.Left);
                        }
                    }

                    // Get the evaluated string
                    hString = hTotalSumNode.GetExpression();

                    // haiTerms and hString are already taken, so the nudge below changes only the
                    // tree and iPlausibleError. The first pass nudges the leaf at this position in
                    // left-to-right order.
                    int iErrorTermNumStart = m_hRNG.Next(0, iNumTerms);
                    int iErrorTermNum = 0;

                    // Repeats until the nudged tree evaluates above 0. A nudge that fails this
                    // test is undone before the next pass.
                    for (int iRegenCount = 0; ; ++iRegenCount)
                    {
                        hNodeStack.Clear();
                        hNodeStack.Push(hTotalSumNode);

                        int iOrigTargetVal = -1;
                        Tiger_Calc_Tree_Node hErrorNode = null;

                        while (hNodeStack.Count > 0)
                        {
                            hNode = hNodeStack.Pop();

                            if (hNode.Leaf)
                            {
                                // Should the error value be put into this node?
                                if (iErrorTermNumStart == iErrorTermNum)
                                {
                                    // This is the node to put the error value into
                                    hErrorNode = hNode;

                                    // Store the original value of the node
                                    iOrigTargetVal = hNode.TargetValue;

                                    // Get an integer between -5 and 5, or
                                    // get an integer between -1 and 1, then multiply by 10
                                    int iErrorNodeDev;
                                    // The deviation is one of -10, -5 to -1, 1 to 5, or 10. Next's
                                    // upper bound is exclusive, and 0 is turned into 1 below.
                                    if (m_hRNG.Next(0, 2) == 0)
                                    {
                                        iErrorNodeDev = m_hRNG.Next(-5, 6);
                                    }
                                    else
                                    {
                                        iErrorNodeDev = m_hRNG.Next(-1, 2) * 10;
                                    }

                                    // Must have an error node deviation of at least 1 absolute difference
                                    // Change a value of 0 to 1
                                    if (iErrorNodeDev == 0)
                                    {
                                        iErrorNodeDev = 1;
                                    }

                                    hNode.TargetValue += iErrorNodeDev;

                                    // A result of 0 or 1 moves to 2 and -1 moves to -2, going one
                                    // step further when that would restore the original. The leaf
                                    // therefore always changes and never ends at -1, 0 or 1. E.g.
                                    // 2 with deviation -1 gives 1, then 3.
                                    if (hNode.TargetValue >= 0 && hNode.TargetValue < 2)
                                    {
                                        if (iOrigTargetVal != 2)
                                        {
                                            hNode.TargetValue = 2;
                                        }
                                        else
                                        {
                                            hNode.TargetValue = 3;
                                        }
                                    }
                                    else if (hNode.TargetValue < 0 && hNode.TargetValue > -2)
                                    {
                                        if (iOrigTargetVal != -2)
                                        {
                                            hNode.TargetValue = -2;
                                        }
                                        else
                                        {
                                            hNode.TargetValue = -3;
                                        }
                                    }

                                    // Only one leaf is nudged per pass.
                                    break;
                                }

                                // Increment the error value array position counter
                                ++iErrorTermNum;
                            }
                            else
                            {
                                // Node is not a leaf, so push the children of the node
                                hNodeStack.Push(hNode.Right);
                                hNodeStack.Push(hNode.Left);
                            }
                        }

                        // Evaluate the modified tree 
                        iPlausibleError = hTotalSumNode.Evaluate();

                        // If the output value is positive we're good to go
                        if (iPlausibleError > 0)
                        {
                            break;
                        }

                        // The random error was not usable, so restore the value to what it should have been
                        hErrorNode.TargetValue = iOrigTargetVal;
                    }
                }
                else
                {
                    // There are no op nodes
                    haiTerms[0] = iSum;
                    hString = string.Format("{0}", iSum);

                    int iErrorNodeDev;
                    // Next(-5, 5) stops at 4, and every non-positive deviation becomes 1. The
                    // error is thus iSum plus 1, 2, 3, 4 or 10; e.g. iSum 7 with deviation -3
                    // gives 8.
                    if (m_hRNG.Next(0, 2) == 0)
                    {
                        iErrorNodeDev = m_hRNG.Next(-5, 5);
                    }
                    else
                    {
                        iErrorNodeDev = m_hRNG.Next(-1, 2) * 10;
                    }

                    int iErrorNodePos = iErrorNodeDev;

                    // Must have a positive error node deviation
                    // Change a value of 0 or less to 1
                    if (iErrorNodePos <= 0)
                    {
                        iErrorNodePos = 1;
                    }

                    iPlausibleError = iSum + iErrorNodePos;

                    // Reachable only when iSum is below 1, e.g. iSum -1 plus 1 gives 0, which
                    // becomes 2.
                    if (iPlausibleError < 2 && iPlausibleError > -2)
                    {
                        // Change the eval value so that it is at least an absolute diff of 2
                        iPlausibleError = 2;
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Redraws the whole set until it has at most one MULT and one SUB and, with three or more
        /// ops, is not all ADD. Zero ops gives null. The cast of Next(0, 3) requires the enum's
        /// values 0 to 2 to be exactly ADD, MULT and SUB. Larger counts pass less often, so more
        /// redraws are needed.
        /// </summary>
        protected void ChooseOps(ref TIGER_CALCULATION_OP[] haeOps, int iNumOps)
        {
            int iOpIndex;

            if (iNumOps == 0)
            {
                // There are no ops - cool
                haeOps = null;
            }
            else
            {
                // There are some ops
                haeOps = new TIGER_CALCULATION_OP[iNumOps];

                bool iStartOk = false;

                while (!iStartOk)
                {
                    int iNumAdd = 0;
                    int iNumMult = 0;
                    int iNumSub = 0;

                    for (iOpIndex = 0; iOpIndex < iNumOps; ++iOpIndex)
                    {
                        // Choose a random operator type
                        haeOps[iOpIndex] = (TIGER_CALCULATION_OP)m_hRNG.Next(0, 3);

                        // Keep track of the types of operator so far
                        if (haeOps[iOpIndex] == TIGER_CALCULATION_OP.ADD)
                        {
                            ++iNumAdd;
                        }

                        if (haeOps[iOpIndex] == TIGER_CALCULATION_OP.MULT)
                        {
                            ++iNumMult;
                        }

                        if (haeOps[iOpIndex] == TIGER_CALCULATION_OP.SUB)
                        {
                            ++iNumSub;
                        }
                    }

                    // Accept combinations that have 1 or less multiples and subtracts
                    if (iNumSub <= 1 && iNumMult <= 1)
                    {
                        if (iNumOps >= 3)
                        {
                            // Because of MDAS rules, can't have all additions in a 3+ term sum.
                            // So check to see that this is not the case
                            if (iNumAdd != iNumOps)
                            {
                                // Acceptable start
                                iStartOk = true;
                            }
                        }
                        else
                        {
                            // Acceptable start
                            iStartOk = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// haiEvalPriority gives each op a random rank, with rank 0 evaluated first. haiEvalOrder
        /// is the inverse and gives the op for each rank. E.g. ranks [2, 0, 1] give order [1, 2,
        /// 0].
        /// </summary>
        protected void ChooseEvalOrder(ref int[] haiEvalOrder, ref int[] haiEvalPriority, int iNumOps)
        {
            int iOpIndex;

            if (iNumOps == 0)
            {
                // There are no ops - cool
                haiEvalOrder = null;
            }
            else
            {
                // There are some ops
                haiEvalPriority = new int[iNumOps];

                // Fill the priority array in order
                for (iOpIndex = 0; iOpIndex < iNumOps; ++iOpIndex)
                {
                    haiEvalPriority[iOpIndex] = iOpIndex;
                }

                // Randomise the array
                for (iOpIndex = 0; iOpIndex < iNumOps; ++iOpIndex)
                {
                    // Swapping each slot with a random slot keeps the array a permutation of 0 to
                    // iNumOps - 1.
                    int iIndex = m_hRNG.Next(0, iNumOps);

                    int iPrevVal = haiEvalPriority[iIndex];

                    haiEvalPriority[iIndex] = haiEvalPriority[iOpIndex];

                    haiEvalPriority[iOpIndex] = iPrevVal;
                }

                // Create the eval order array
                haiEvalOrder = new int[iNumOps];
                for (iOpIndex = 0; iOpIndex < iNumOps; ++iOpIndex)
                {
                    haiEvalOrder[haiEvalPriority[iOpIndex]] = iOpIndex;
                }
            }
        }

        /// <summary>
        /// Builds the subtree rooted at op iNode. Each child is the highest-ranked op below iNode's
        /// rank on that side, searching outward and stopping at the first op of higher rank; with
        /// none, the child is a leaf. E.g. ranks [1, 2, 0] make a op0 b op1 c op2 d into (a op0 b)
        /// op1 (c op2 d). Every node starts with the full ±INFINITY range.
        /// </summary>
        protected Tiger_Calc_Tree_Node BuildTree(TIGER_CALCULATION_OP[] haeOps, int[] haiEvalPriority, int iNode)
        {
            int iNodeNum;
            Tiger_Calc_Tree_Node hNode;
            int iThisNodeEvalPriority;
            int iNodeEvalPriority;

            iThisNodeEvalPriority = haiEvalPriority[iNode];

            // Create the node
            hNode = new Tiger_Calc_Tree_Node(haeOps[iNode], -INFINITY, INFINITY);

            int iLeftNode = -1;
            int iLowLeftEvalPriority = -1;

            // Search to the left of this node
            for (iNodeNum = iNode - 1;iNodeNum >= 0; --iNodeNum)
            {
                iNodeEvalPriority = haiEvalPriority[iNodeNum];

                // Lower-ranked ops before the next higher-ranked one belong to this subtree, and
                // the highest of them is the direct child.
                if (iNodeEvalPriority < iThisNodeEvalPriority
                    && iNodeEvalPriority > iLowLeftEvalPriority)
                {
                    iLeftNode = iNodeNum;
                    iLowLeftEvalPriority = iNodeEvalPriority;
                }
                else if (iNodeEvalPriority > iThisNodeEvalPriority)
                {
                    // Hit a higher priority node - stop searching
                    break;
                }
            }

            if (iLeftNode == -1)
            {
                // No nodes left, so create an empty node
                hNode.Left = new Tiger_Calc_Tree_Node(-INFINITY, INFINITY);
            }
            else
            {
                hNode.Left = BuildTree(haeOps, haiEvalPriority, iLeftNode);
            }

            int iRightNode = -1;
            int iLowRightEvalPriority = -1;

            // Search to the right of this node
            for (iNodeNum = iNode + 1; iNodeNum < haiEvalPriority.Length; ++iNodeNum)
            {
                iNodeEvalPriority = haiEvalPriority[iNodeNum];

                if (iNodeEvalPriority < iThisNodeEvalPriority
                    && iNodeEvalPriority > iLowRightEvalPriority)
                {
                    iRightNode = iNodeNum;
                    iLowRightEvalPriority = iNodeEvalPriority;
                }
                else if (iNodeEvalPriority > iThisNodeEvalPriority)
                {
                    // Hit a higher priority node - stop searching
                    break;
                }
            }

            if (iRightNode == -1)
            {
                // No nodes left, so create an empty node
                hNode.Right = new Tiger_Calc_Tree_Node(-INFINITY, INFINITY);
            }
            else
            {
                hNode.Right = BuildTree(haeOps, haiEvalPriority, iRightNode);
            }

            return hNode;
        }

        /// <summary>
        /// Narrows every node's [MinValue, MaxValue] so that its bounds agree with its parent's and
        /// children's bounds. Returns false as soon as any range is empty.
        /// </summary>
        protected bool MinMaxTree(Tiger_Calc_Tree_Node hNode)
        {
            // Perform a narrowing based on the minimums and maximums first
            // Start from the root and work downwards following constraints
            Stack<Tiger_Calc_Tree_Node> hNodeStack = new Stack<Tiger_Calc_Tree_Node>(10);
            hNodeStack.Push(hNode);

            while(hNodeStack.Count > 0)
            {
                Tiger_Calc_Tree_Node hCurNode = hNodeStack.Pop();

                if (hCurNode.MaxValue < hCurNode.MinValue)
                {
                    // Impossible group of constraints, return failure
                    return false;
                }

                // Every term lies in [m_iMinTerm, m_iMaxTerm].
                if (hCurNode.Leaf)
                {
                    // Set min/max value constraints
                    if (hCurNode.MinValue < m_iMinTerm)
                    {
                        hCurNode.MinValue = m_iMinTerm;
                    }

                    if (hCurNode.MaxValue > m_iMaxTerm)
                    {
                        hCurNode.MaxValue = m_iMaxTerm;
                    }
                }
                else
                {
                    // Node is not a leaf, so push the children of the node
                    hNodeStack.Push(hCurNode.Right);
                    hNodeStack.Push(hCurNode.Left);
                }
            }

            // Perform a narrowing based on children of mult nodes
            // Start from the root and work downwards following constraints
            hNodeStack.Clear();
            hNodeStack.Push(hNode);

            while (hNodeStack.Count > 0)
            {
                Tiger_Calc_Tree_Node hCurNode = hNodeStack.Pop();

                if (hCurNode.MaxValue < hCurNode.MinValue)
                {
                    // Impossible group of constraints, return failure
                    return false;
                }

                // Operands of MULT, whether leaves or subtrees, are held to [m_iMinTermForMult,
                // m_iMaxTermForMult]. This keeps divisors above 0 in Inverse and
                // ChooseMultiplicationResult.
                if (hCurNode.Op == TIGER_CALCULATION_OP.MULT)
                {
                    // Set min/max values based on op constraints
                    if (hCurNode.Left.MinValue < m_iMinTermForMult)
                    {
                        hCurNode.Left.MinValue = m_iMinTermForMult;
                    }

                    if (hCurNode.Right.MinValue < m_iMinTermForMult)
                    {
                        hCurNode.Right.MinValue = m_iMinTermForMult;
                    }

                    if (hCurNode.Left.MaxValue > m_iMaxTermForMult)
                    {
                        hCurNode.Left.MaxValue = m_iMaxTermForMult;
                    }

                    if (hCurNode.Right.MaxValue > m_iMaxTermForMult)
                    {
                        hCurNode.Right.MaxValue = m_iMaxTermForMult;
                    }
                }

                if (!hCurNode.Leaf)
                {
                    // Node is not a leaf, so push the children of the node
                    hNodeStack.Push(hCurNode.Right);
                    hNodeStack.Push(hCurNode.Left);
                }
            }

            // Perform a narrowing based on the operators
            // Start from the root and work downwards following the constraints
            bool bChanged;

            // Repeats until a full pass changes nothing. Every update only lowers a max or raises
            // a min, so the loop ends either at a fixed point or at an empty range.
            do
            {
                bChanged = false;

                hNodeStack.Clear();
                hNodeStack.Push(hNode);

                while (hNodeStack.Count > 0)
                {
                    Tiger_Calc_Tree_Node hCurNode = hNodeStack.Pop();

                    if (hCurNode.MaxValue < hCurNode.MinValue)
                    {
                        // Impossible group of constraints, return failure
                        return false;
                    }

                    // ADD and MULT grow with both operands here, so the left max pairs the node
                    // max with the right min, and the left min pairs the node min with the right
                    // max. E.g. MULT, node [20, 30], right [2, 5]: left max is 30 / 2 = 15, left
                    // min is 20 / 5 = 4.
                    if (!hCurNode.Leaf)
                    {
                        // This is an op node
                        if (hCurNode.Op == TIGER_CALCULATION_OP.MULT
                            || hCurNode.Op == TIGER_CALCULATION_OP.ADD)
                        {
                            // Do designs for multiplication and addition ops
                            int iLeftMaxInv;
                            int iLeftMinInv;
                            int iRightMaxInv;
                            int iRightMinInv;
                            int iMaxEval;
                            int iMinEval;

                            // Get the inverse of left max with respect to right min
                            iLeftMaxInv = Inverse(hCurNode.Op, hCurNode.MaxValue, hCurNode.Right.MinValue);

                            // Get the inverse of left min with respect to the right max
                            iLeftMinInv = Inverse(hCurNode.Op, hCurNode.MinValue, hCurNode.Right.MaxValue);

                            // E.g. node min 7 and right max 2: 7 / 2 truncates to 3, and 3 * 2 = 6
                            // is below 7, so the left min becomes 4. Upper bounds need no such
                            // step because truncation already rounds them down.
                            if (Evaluate(hCurNode.Op, iLeftMinInv, hCurNode.Right.MaxValue) < hCurNode.MinValue)
                            {
                                // Nasty rounding issues, we underran on the lower limit.
                                // Correct it by rounding up.
                                ++iLeftMinInv;
                            }

                            if (hCurNode.Left.MaxValue > iLeftMaxInv)
                            {
                                // Change the max value of the left node
                                hCurNode.Left.MaxValue = iLeftMaxInv;

                                bChanged = true;
                            }

                            if (hCurNode.Left.MinValue < iLeftMinInv)
                            {
                                // Change the min value of the left node
                                hCurNode.Left.MinValue = iLeftMinInv;

                                bChanged = true;
                            }

                            // Get the inverse of right max with respect to left min
                            iRightMaxInv = Inverse(hCurNode.Op, hCurNode.MaxValue, hCurNode.Left.MinValue);

                            // Get the inverse of right min with respect to the left max
                            iRightMinInv = Inverse(hCurNode.Op, hCurNode.MinValue, hCurNode.Left.MaxValue);

                            if (Evaluate(hCurNode.Op, hCurNode.Left.MaxValue, iRightMinInv) < hCurNode.MinValue)
                            {
                                // Nasty rounding issues, we underran on the lower limit.
                                // Correct it by rounding up.
                                ++iRightMinInv;
                            }

                            if (hCurNode.Right.MaxValue > iRightMaxInv)
                            {
                                // Change the max value of the right node
                                hCurNode.Right.MaxValue = iRightMaxInv;

                                bChanged = true;
                            }

                            if (hCurNode.Right.MinValue < iRightMinInv)
                            {
                                // Change the min value of the right node
                                hCurNode.Right.MinValue = iRightMinInv;

                                bChanged = true;
                            }

                            // Get the eval value of left max with respect to right max
                            iMaxEval = Evaluate(hCurNode.Op, hCurNode.Left.MaxValue, hCurNode.Right.MaxValue);

                            // Get the eval value of left min with respect to the right min
                            iMinEval = Evaluate(hCurNode.Op, hCurNode.Left.MinValue, hCurNode.Right.MinValue);

                            // Cuts the node's own range to what its children can produce.
                            if (hCurNode.MaxValue > iMaxEval)
                            {
                                // Change the max value of this node
                                hCurNode.MaxValue = iMaxEval;

                                bChanged = true;
                            }

                            if (hCurNode.MinValue < iMinEval)
                            {
                                // Change the min value of this node
                                hCurNode.MinValue = iMinEval;

                                bChanged = true;
                            }

                            if (hCurNode.MaxValue < hCurNode.MinValue)
                            {
                                // Impossible group of constraints, return failure
                                return false;
                            }
                        }
                        else if(hCurNode.Op == TIGER_CALCULATION_OP.SUB)
                        {
                            // Do designs for subtraction op
                            int iLeftMaxInv;
                            int iLeftMinInv;
                            int iRightMaxEval;
                            int iRightMinEval;
                            int iMaxEval;
                            int iMinEval;

                            // Get the inverse of left max with respect to right max
                            iLeftMaxInv = Inverse(hCurNode.Op, hCurNode.MaxValue, hCurNode.Right.MaxValue);

                            // Get the inverse of left min with respect to the right min
                            iLeftMinInv = Inverse(hCurNode.Op, hCurNode.MinValue, hCurNode.Right.MinValue);

                            // For SUB the left operand is node plus right. The largest left pairs
                            // the node max with the right max, and the smallest pairs the node min
                            // with the right min.
                            if (hCurNode.Left.MaxValue > iLeftMaxInv)
                            {
                                // Change the max value of the left node
                                hCurNode.Left.MaxValue = iLeftMaxInv;

                                bChanged = true;
                            }

                            if (hCurNode.Left.MinValue < iLeftMinInv)
                            {
                                // Change the min value of the left node
                                hCurNode.Left.MinValue = iLeftMinInv;

                                bChanged = true;
                            }

                            // Get the eval value of left max with respect to this min
                            iRightMaxEval = Evaluate(hCurNode.Op, hCurNode.Left.MaxValue, hCurNode.MinValue);

                            // Get the eval value of left min with respect to this max
                            iRightMinEval = Evaluate(hCurNode.Op, hCurNode.Left.MinValue, hCurNode.MaxValue);

                            // The right operand is left minus node. E.g. node [3, 5] and left [4,
                            // 9] hold the right to [4 - 5, 9 - 3] = [-1, 6].
                            if (hCurNode.Right.MaxValue > iRightMaxEval)
                            {
                                // Change the max value of the right node
                                hCurNode.Right.MaxValue = iRightMaxEval;

                                bChanged = true;
                            }

                            if (hCurNode.Right.MinValue < iRightMinEval)
                            {
                                // Change the min value of the right node
                                hCurNode.Right.MinValue = iRightMinEval;

                                bChanged = true;
                            }

                            // Get the eval value of left max with respect to right min
                            iMaxEval = Evaluate(hCurNode.Op, hCurNode.Left.MaxValue, hCurNode.Right.MinValue);

                            // Get the eval value of left min with respect to the right max
                            iMinEval = Evaluate(hCurNode.Op, hCurNode.Left.MinValue, hCurNode.Right.MaxValue);

                            if (hCurNode.MaxValue > iMaxEval)
                            {
                                // Change the max value of this node
                                hCurNode.MaxValue = iMaxEval;

                                bChanged = true;
                            }

                            if (hCurNode.MinValue < iMinEval)
                            {
                                // Change the min value of this node
                                hCurNode.MinValue = iMinEval;

                                bChanged = true;
                            }

                            if (hCurNode.MaxValue < hCurNode.MinValue)
                            {
                                // Impossible group of constraints, return failure
                                return false;
                            }
                        }

                        // Node is not a leaf, so push the children of the node
                        hNodeStack.Push(hCurNode.Right);
                        hNodeStack.Push(hCurNode.Left);
                    }

                }

            } while (bChanged == true);

            return true;
        }

        /// <summary>
        /// Finds, in pre-order from the left, the first ADD or SUB node whose children are not both
        /// fixed. It fixes that node's value if unset, then fixes both children, and returns
        /// without going deeper, so only one node is handled per call. Returns false if a fixed
        /// value has fallen outside its range or if any range it visits is empty.
        /// </summary>
        protected bool ChooseNonMultResult(Tiger_Calc_Tree_Node hTree)
        {
            int iCurTermValue;

            if (hTree.TargetValueSet)
            {
                if (hTree.TargetValue > hTree.MaxValue
                    || hTree.TargetValue < hTree.MinValue)
                {
                    // Something has changed our imposed constraints - return fail
                    return false;
                }
            }

            if (hTree.MaxValue < hTree.MinValue)
            {
                // Impossible constraints - return fail
                return false;
            }

            if (hTree.Leaf)
            {
                // This is a leaf node - return success
                return true;
            }

            if (hTree.Op != TIGER_CALCULATION_OP.MULT
                && (!hTree.Left.TargetValueSet
                || !hTree.Right.TargetValueSet))
            {
                int iRight;
                int iLeft;

                // This is not a multiples node
                if (!hTree.TargetValueSet)
                {
                    // No target value set, so choose one randomly within the constraints
                    if (hTree.MinValue > hTree.MaxValue)
                    {
                        // Invalid constraints
                        return false;
                    }

                    // Next's upper bound is exclusive, hence the + 1.
                    iCurTermValue = m_hRNG.Next(hTree.MinValue, hTree.MaxValue + 1);
                    hTree.TargetValue = iCurTermValue;
                    hTree.MinValue = iCurTermValue;
                    hTree.MaxValue = iCurTermValue;

                    // At this point, a valid target value has been chosen for the node.
                    // Select child values constrained by the target value that still perform a similar role
                    // to their parent in a narrowing scheme.
                    int iImposedLeftMin = 0;
                    int iImposedLeftMax = 0;
                    int iImposedRightMin = 0;
                    int iImposedRightMax = 0;

                    // These bounds make every right value left in range pair with a left value in
                    // range. E.g. ADD target 10, left [1, 8], right [3, 9]: the left is cut to [1,
                    // 7] and the right stays [3, 9].
                    if (hTree.Op == TIGER_CALCULATION_OP.ADD)
                    {
                        // Target is a sum, so ensure left and right children sum to target

                        // Constrain the right and left children according to the constraint given to the parent
                        iImposedLeftMin = iCurTermValue - hTree.Right.MaxValue;
                        iImposedLeftMax = iCurTermValue - hTree.Right.MinValue;
                        iImposedRightMin = iCurTermValue - hTree.Left.MaxValue;
                        iImposedRightMax = iCurTermValue - hTree.Left.MinValue;
                    }
                    else if (hTree.Op == TIGER_CALCULATION_OP.SUB)
                    {
                        // Target is a difference, so constrain to difference between left and right
                        // equals target

                        // Constrain the right and left children according to the constraint given to the parent
                        iImposedLeftMin = hTree.Right.MinValue + iCurTermValue;
                        iImposedLeftMax = hTree.Right.MaxValue + iCurTermValue;
                        iImposedRightMin = hTree.Left.MinValue - iCurTermValue;
                        iImposedRightMax = hTree.Left.MaxValue - iCurTermValue;
                    }

                    if (hTree.Left.MinValue < iImposedLeftMin)
                    {
                        // Left min value is not valid
                        hTree.Left.MinValue = iImposedLeftMin;
                    }

                    if (hTree.Left.MaxValue > iImposedLeftMax)
                    {
                        // Left max value is not valid
                        hTree.Left.MaxValue = iImposedLeftMax;
                    }

                    if (hTree.Right.MinValue < iImposedRightMin)
                    {
                        // Right min value is not valid
                        hTree.Right.MinValue = iImposedRightMin;
                    }

                    if (hTree.Right.MaxValue > iImposedRightMax)
                    {
                        // Right max value is not valid
                        hTree.Right.MaxValue = iImposedRightMax;
                    }
                }

                // When the target was already fixed, the imposed bounds were skipped. These ranges
                // then come from the last MinMaxTree run.
                if (hTree.Left.MinValue > hTree.Left.MaxValue
                    || hTree.Right.MinValue > hTree.Right.MaxValue)
                {
                    // Something went wrong with choosing the min and max values
                    return false;
                }

                // Choose a value for the right term as the left term is dependent on this
                iRight = m_hRNG.Next(hTree.Right.MinValue, hTree.Right.MaxValue + 1);

                // iRight is now the target for the right node.  We must now calculate the
                // target for the left node, by performing a reverse operation.
                // We know from the parent op what relationship the output has with left and right terms
                iLeft = Inverse(hTree.Op,  hTree.TargetValue, iRight);

                hTree.Left.TargetValue = iLeft;
                hTree.Left.MinValue = iLeft;
                hTree.Left.MaxValue = iLeft;

                hTree.Right.TargetValue = iRight;
                hTree.Right.MinValue = iRight;
                hTree.Right.MaxValue = iRight;

                // The children are handled by the next call
                return true;
            }

            // Call recursively on children
            if (!ChooseNonMultResult(hTree.Left))
            {
                return false;
            }

            if (!ChooseNonMultResult(hTree.Right))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like ChooseNonMultResult but for MULT nodes. The first such node in pre-order
        /// whose children are not both fixed gets a product and two factors, then the call returns.
        /// With no product fixed yet, the work grows with the left range width times the node range
        /// width.
        /// </summary>
        protected bool ChooseMultiplicationResult(Tiger_Calc_Tree_Node hTree)
        {
            int iNumPossibleTargets;

            if (hTree.TargetValueSet)
            {
                if (hTree.TargetValue > hTree.MaxValue
                    || hTree.TargetValue < hTree.MinValue)
                {
                    // Something has changed our imposed constraints - return fail
                    return false;
                }
            }

            if (hTree.MaxValue < hTree.MinValue)
            {
                // Impossible constraints - return fail
                return false;
            }
            
            if (hTree.Leaf)
            {
                // This is a leaf node - return success
                return true;
            }

            if (hTree.Op == TIGER_CALCULATION_OP.MULT
                && (!hTree.Left.TargetValueSet
                || !hTree.Right.TargetValueSet))
            {
                if (!hTree.TargetValueSet)
                {
                    // Counts (left, product) pairs where the left factor divides the product and
                    // the quotient fits the right range, then picks one uniformly. This relies on
                    // MinMaxTree having raised Left.MinValue to at least m_iMinTermForMult, which
                    // keeps iL above 0 for the modulo.
                    iNumPossibleTargets = 0;

                    for (int iL = hTree.Left.MinValue;iL <= hTree.Left.MaxValue;++iL)
                    {
                        for (int iVal = hTree.MinValue;iVal <= hTree.MaxValue;++iVal)
                        {
                            if (iVal % iL == 0)
                            {
                                // Evenly divides
                                int iVal2 = iVal / iL;

                                if (iVal2 >= hTree.Right.MinValue
                                    && iVal2 <= hTree.Right.MaxValue)
                                {
                                    ++iNumPossibleTargets;
                                }
                            }
                        }
                    }

                    if (iNumPossibleTargets == 0)
                    {
                        // No values fit the constraints - fail
                        return false;
                    }

                    // Choose a random number between 0 and the number of possible targets
                    int iTarget = m_hRNG.Next(0, iNumPossibleTargets);

                    // Increment through the target values until the required value is
                    // hit, then tag this as the target
                    iNumPossibleTargets = 0;

                    // This pass walks pairs in the same order as the count. The extra loop
                    // condition ends the outer loop once the chosen pair is taken, because break
                    // leaves only the inner loop.
                    for (int iL = hTree.Left.MinValue; iL <= hTree.Left.MaxValue && iNumPossibleTargets <= iTarget; ++iL)
                    {
                        for (int iVal = hTree.MinValue; iVal <= hTree.MaxValue; ++iVal)
                        {
                            if (iVal % iL == 0)
                            {
                                // Evenly divides
                                int iVal2 = iVal / iL;

                                if (iVal2 >= hTree.Right.MinValue
                                    && iVal2 <= hTree.Right.MaxValue)
                                {
                                    if (iNumPossibleTargets == iTarget)
                                    {
                                        // Hit the chosen target
                                        hTree.TargetValue = iVal;
                                        hTree.MinValue = iVal;
                                        hTree.MaxValue = iVal;

                                        hTree.Left.TargetValue = iL;
                                        hTree.Left.MinValue = iL;
                                        hTree.Left.MaxValue = iL;

                                        hTree.Right.TargetValue = iVal2;
                                        hTree.Right.MinValue = iVal2;
                                        hTree.Right.MaxValue = iVal2;

                                        ++iNumPossibleTargets;
                                        break;
                                    }
                                    else
                                    {
                                        ++iNumPossibleTargets;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The product is already fixed, so only its divisors in the left range whose
                    // quotient fits the right range qualify. E.g. product 12 with left and right
                    // both [2, 6] gives 2×6, 3×4, 4×3 and 6×2, four choices.
                    iNumPossibleTargets = 0;

                    int iVal = hTree.TargetValue;

                    for (int iL = hTree.Left.MinValue; iL <= hTree.Left.MaxValue; ++iL)
                    {
                        if (iVal % iL == 0)
                        {
                            // Evenly divides
                            int iVal2 = iVal / iL;

                            if (iVal2 >= hTree.Right.MinValue
                                && iVal2 <= hTree.Right.MaxValue)
                            {
                                ++iNumPossibleTargets;
                            }
                        }
                    }

                    if (iNumPossibleTargets == 0)
                    {
                        // No values fit the constraints - fail
                        return false;
                    }

                    // Choose a random number between 0 and the number of possible targets
                    int iTarget = m_hRNG.Next(0, iNumPossibleTargets);

                    // Increment through the target values until the required value is
                    // hit, then tag this as the target
                    iNumPossibleTargets = 0;

                    for (int iL = hTree.Left.MinValue; iL <= hTree.Left.MaxValue; ++iL)
                    {
                        if (iVal % iL == 0)
                        {
                            // Evenly divides
                            int iVal2 = iVal / iL;

                            if (iVal2 >= hTree.Right.MinValue
                                && iVal2 <= hTree.Right.MaxValue)
                            {
                                if (iNumPossibleTargets == iTarget)
                                {
                                    // Hit the chosen target

                                    hTree.Left.TargetValue = iL;
                                    hTree.Left.MinValue = iL;
                                    hTree.Left.MaxValue = iL;

                                    hTree.Right.TargetValue = iVal2;
                                    hTree.Right.MinValue = iVal2;
                                    hTree.Right.MaxValue = iVal2;

                                    break;
                                }
                                else
                                {
                                    ++iNumPossibleTargets;
                                }
                            }
                        }
                    }
                }

                // The children are handled by the next call
                return true;
            }

            // Call recursively on children
            if (!ChooseMultiplicationResult(hTree.Left))
            {
                return false;
            }

            if (!ChooseMultiplicationResult(hTree.Right))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The fields of this class make up the version 0 format as the formatter writes it.
        /// Changing them needs a new version number and a new class, or older saves no longer
        /// match.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public Random m_hRNG;
            public Int32[] m_haiTermsLHS;
            public Int32[] m_haiTermsRHS;
            public TIGER_CALCULATION_OP[] m_haeOpsLHS;
            public TIGER_CALCULATION_OP[] m_haeOpsRHS;
            public Int32[] m_haiEvalOrderLHS;
            public Int32[] m_haiEvalPriorityLHS;
            public Int32[] m_haiEvalOrderRHS;
            public Int32[] m_haiEvalPriorityRHS;
            public String m_hString;
            public Int32 m_iSumLHS;
            public Int32 m_iSumRHS;
            public Int32 m_iMinTerm;
            public Int32 m_iMaxTerm;
            public Int32 m_iMaxTermForMult;
            public Int32 m_iMinTermForMult;
        }

        /// <summary>
        /// Used as the unbounded limit in node ranges, with the sign giving the direction, and as
        /// Inverse's result for a 0 divisor.
        /// </summary>
        private const int INFINITY = 1000000;

        protected Random m_hRNG = null;

        protected int[] m_haiTermsLHS = null;
        protected int[] m_haiTermsRHS = null;
        protected TIGER_CALCULATION_OP[] m_haeOpsLHS = null;
        protected TIGER_CALCULATION_OP[] m_haeOpsRHS = null;
        protected int[] m_haiEvalOrderLHS = null;
        protected int[] m_haiEvalPriorityLHS = null;
        protected int[] m_haiEvalOrderRHS = null;
        protected int[] m_haiEvalPriorityRHS = null;
        protected string m_hString;
        protected int m_iSumLHS;
        protected int m_iSumRHS;

        /// <summary>
        /// Defaults that apply only until Initialise, which overwrites all four.
        /// </summary>
        protected int m_iMinTerm;
        protected int m_iMaxTerm = 1000000;
        protected int m_iMaxTermForMult = 1000;
        protected int m_iMinTermForMult;
    }
}
