/*
 * Models one node of an arithmetic expression tree: operator nodes hold an op and two child nodes,
 * while leaf nodes hold a target value. A tree is built by creating nodes and then setting Left,
 * Right and TargetValue. GetExpression and Evaluate then recurse from the root down to the leaves.
 * GetExpression turns the tree into text, using CharOp for each operator's symbol. Evaluate passes
 * each operator node's op and its two children's results to Tiger_Calculation.Evaluate.
 */
using System;
using System.Runtime.InteropServices;

namespace BrainTrainer
{
    /// <summary>
    /// A node on a 'floor plan' representing the order of evalutation
    /// Operator nodes (Leaf == false) are combined with + - x / by
    /// their left and right descendents, being either Operator or Leaf
    /// nodes. Leaf nodes have no operator (it's ===), but have a value.
    /// A floor plan can be evaluated by recursing down the tree. Operator
    /// nodes recurse and evalute their left and right nodes. Leaf nodes
    /// return their values to their callers.
    /// </summary>
    class Tiger_Calc_Tree_Node
    {
        /// <summary>
        /// Builds an operator node whose children start null. Left and Right must both be set
        /// before GetExpression or Evaluate is called, since both dereference the children without
        /// checks.
        /// </summary>
        public Tiger_Calc_Tree_Node(TIGER_CALCULATION_OP eOp, int iMinValue, int iMaxValue)
        {
            m_iMaxValue = iMaxValue;
            m_iMinValue = iMinValue;
            m_iTargetValue = 0;
            m_eOp = eOp;
            m_bTargetValueSet = false;
            m_bLeaf = false;
            m_hLeft = null;
            m_hRight = null;
        } // Tiger_Calc_Tree_Node

        /// <summary>
        /// Builds a leaf node and casts -1 to the op type. GetExpression and Evaluate tell leaves
        /// apart by m_bLeaf, not by this op value.
        /// </summary>
        public Tiger_Calc_Tree_Node(int iMinValue, int iMaxValue)
        {
            m_iMaxValue = iMaxValue;
            m_iMinValue = iMinValue;
            m_iTargetValue = 0;
            m_eOp = (TIGER_CALCULATION_OP)(-1);
            m_bTargetValueSet = false;
            m_bLeaf = true;
            m_hLeft = null;
            m_hRight = null;
        } // Tiger_Calc_Tree_Node

        /// <summary>
        /// Returns a displayable version of the current tree
        /// </summary>
        public string GetExpression()
        {
            string pLeftExp = null;
            string pRightExp = null;
            string pExpression;

            if (m_bLeaf)
            {
                // A leaf prints its target value, which stays 0 until TargetValue is set.
                return (String.Format("{0}", m_iTargetValue));
            }

            // Only operator children are wrapped in parentheses, so a tree for 3 plus 4, times 5
            // prints as "(3 + 4) x 5". Every operator child gets parentheses even where precedence
            // would not need them, e.g. "(2 x 3) + 4".
            if (m_hLeft.Leaf)
            {
                pLeftExp = m_hLeft.GetExpression();
            }
            else
            {
                pLeftExp = String.Format("({0})", m_hLeft.GetExpression());
            }

            if (m_hRight.Leaf)
            {
                pRightExp = m_hRight.GetExpression();
            }
            else
            {
                pRightExp = String.Format("({0})", m_hRight.GetExpression());
            }

            pExpression = String.Format("{0} {1} {2}", pLeftExp,
                CharOp(m_eOp), pRightExp);

            return (pExpression);
        } // GetExpression

        /// <summary>
        /// Calculate the final figure
        /// </summary>
        public int Evaluate()
        {
            if (m_bLeaf)
            {
                return (m_iTargetValue);
            }

            // The left child is evaluated before the right, and the node's op combines the two
            // results. For the tree above, the left subtree yields 7 and the right leaf yields 5,
            // and the MUL op combines them.
            return (Tiger_Calculation.Evaluate(m_eOp, m_hLeft.Evaluate(), m_hRight.Evaluate()));
        } // Evaluate

        [return: MarshalAs(UnmanagedType.U2)]
        public static char CharOp(TIGER_CALCULATION_OP eOp)
        {
            // Maps each op to its display symbol. Any value without a case here yields '!'.
            switch (eOp)
            {
                case TIGER_CALCULATION_OP.TIGER_CALCULATION_OP__ADD:
                    return ('+');

                case TIGER_CALCULATION_OP.TIGER_CALCULATION_OP__MUL:
                    return ('x');

                case TIGER_CALCULATION_OP.TIGER_CALCULATION_OP__SUB:
                    return ('-');

                default:
                    return ('!');
            }
        } // CharOp

        #region properties
        public Tiger_Calc_Tree_Node Left
        {
            get
            {
                return (m_hLeft);
            }
            set
            {
                m_hLeft = value;
            }
        }

        public Tiger_Calc_Tree_Node Right
        {
            get
            {
                return (m_hRight);
            }
            set
            {
                m_hRight = value;
            }
        }

        public int MaxValue
        {
            get
            {
                return (m_iMaxValue);
            }
            set
            {
                m_iMaxValue = value;
            }
        }

        public int MinValue
        {
            get
            {
                return (m_iMinValue);
            }
            set
            {
                m_iMinValue = value;
            }
        }

        public int TargetValue
        {
            get
            {
                return (m_iTargetValue);
            }

            // Setting any value, even 0, marks it as set. Nothing on this node clears the flag
            // again.
            set
            {
                m_iTargetValue = value;
                m_bTargetValueSet = true;
            }
        }

        public TIGER_CALCULATION_OP Op
        {
            get
            {
                return (m_eOp);
            }
        }

        public bool TargetValueSet
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (m_bTargetValueSet);
            }
        }

        public bool Leaf
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (m_bLeaf);
            }
        }
        #endregion properties

        protected int m_iMaxValue;
        protected int m_iMinValue;
        protected int m_iTargetValue;
        protected TIGER_CALCULATION_OP m_eOp;
        protected bool m_bTargetValueSet;
        protected bool m_bLeaf;
        protected Tiger_Calc_Tree_Node m_hLeft;
        protected Tiger_Calc_Tree_Node m_hRight;
    } // Tiger_Calc_Tree_Node
} // BrainTrainer
