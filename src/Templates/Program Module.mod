! A program module with an empty main routine.
MODULE Module1
    PROC main()
    ENDPROC
ENDMODULE
