using System;

/// <summary>
/// フレンド＠サブシステム・user_attention
/// </summary>
public struct UdAttention
{
    //ユーザー識別子
    public string sNo;

    //状態変更日[yyyyMMdd]
    public string attentionDate;

    //フレンド状態[0:通常,1:フレンド,執着中:3,被執着中:5]
    public int attentionId;

    //状態変更日時
    public System.DateTime createDate;
};
